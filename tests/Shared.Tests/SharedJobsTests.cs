/*
 * Drives the app's shared pages through Phone, with a fresh stub server for each test that is
 * disposed by using var. The tests cover accepting the licence, logging in with a wrong then a
 * right password, surviving a restart and logging out, resetting a password, and the Login page's
 * terms, help and debug settings. Page state and commands are always touched through Phone.Run,
 * and asynchronous outcomes are awaited with WaitUntil, WaitForPage or Alert.
 */
using System;
using CyneRex.Security.Identity;
using CyneRex.Server;
using Obbezo.Views;
using SolviTro.Core.Infraestructure.PicoIoC;
using Stubs.Host;
using Stubs.Server;
using Xamarin.Forms;
using Xunit;

namespace Shared.Tests
{
    public class SharedJobsTests
    {
        [Fact]
        public void LicenceIsAcceptedOnlyOnceLoadedAndTicked_AndItsVersionIsRemembered()
        {
            using var server = StubServer.Start();
            var app = Phone.StartAtLogin(server);
            var page = Phone.Run(() => LicenseAgreement.GetPage(app, new TestLicense(3)) as LicenseAgreement);
            // Ticking the box before the page has loaded is not enough: Accept stays disabled.
            Phone.Run(() => page.ConfirmCheckbox = true);
            Assert.False(Phone.Run(() => page.Accept.CanExecute(null)));

            Phone.Run(() => app.MainPage = new NavigationPage(page));

            Phone.WaitUntil(() => page.IsLoaded);
            Phone.Run(() => page.ConfirmCheckbox = false);
            // Once loaded, unticking disables Accept again, so both loading and the tick are
            // needed.
            Assert.False(Phone.Run(() => page.Accept.CanExecute(null)));

            Phone.Run(() => page.ConfirmCheckbox = true);
            Phone.Run(() => page.Accept.Execute(null));
            // Accepting completes exactly one flow.
            Assert.Equal(1, app.FlowsCompleted);
            // The accepted version 3 needs no page, but version 4 does.
            Assert.Null(Phone.Run(() => LicenseAgreement.GetPage(app, new TestLicense(3))));
            Assert.NotNull(Phone.Run(() => LicenseAgreement.GetPage(app, new TestLicense(4))));
        }

        [Fact]
        public void Login_ReportsAWrongPassword_AndTheSessionSurvivesARestart()
        {
            using var server = StubServer.Start();
            var app = Phone.StartAtLogin(server);
            var model = Phone.LoginModel;
            var identity = DependencyProvider.Current.Resolve<IIdentityService>();

            // Fields and command are set in one Run, so the command sees both values.
            Phone.Run(() => { model.Username = "kiosco.qr"; model.Password = "wrong"; model.Login.Execute(null); });
            var alert = Phone.Alert();
            Assert.Equal("Usuario o contraseña incorrectos", alert.Message);
            // The alert is dismissed, and the test waits for the model to go idle before the next
            // attempt.
            alert.Answer(true);
            Phone.WaitUntil(() => !model.IsBusy);
            Assert.Null(identity.CurrentUser);

            Phone.Run(() => { model.Password = "qr1234"; model.Login.Execute(null); });
            // A successful login is signalled by the first completed flow, and the user then has
            // role 1.
            Phone.WaitUntil(() => app.FlowsCompleted == 1);
            Assert.Equal(1, identity.CurrentUser.Role);

            // A new Init and a new IdentityService stand in for a restart, which restores the
            // saved user name.
            IdentityService.Init(new ObbezoServer());
            Assert.Equal("kiosco.qr", new IdentityService().CurrentUser.UserName);

            // Logout completes a second flow and clears the user.
            Phone.Run(() => model.Logout.Execute(null));
            Phone.WaitUntil(() => app.FlowsCompleted == 2);
            Assert.Null(identity.CurrentUser);
        }

        [Fact]
        public void ResetPassword_SendsTheUserNameToTheServer()
        {
            using var server = StubServer.Start();
            var log = new System.IO.StringWriter();
            // The server's log captures request outcomes, so the final check can find the reset
            // call.
            server.Log = log;
            Phone.StartAtLogin(server);
            var model = Phone.LoginModel;

            Phone.Run(() => model.BeginChangePassword.Execute(null));
            var page = Phone.WaitForPage<ResetPassword>();
            // The reset page reuses the login model rather than a new one.
            Assert.Same(model, page.BindingContext);

            Phone.Run(() => { model.Username = "nadie"; model.SendInstructions.Execute(null); });
            var alert = Phone.Alert();
            Assert.Equal("Usuario desconocido: nadie", alert.Message);
            alert.Answer(true);
            Phone.WaitUntil(() => !model.IsBusy);

            Phone.Run(() => { model.Username = "mgarcia"; model.SendInstructions.Execute(null); });
            alert = Phone.Alert();
            Assert.Equal(Obbezo.Views.Resources.ResetPassword.captionInstructionsSent, alert.Message);
            alert.Answer(true);
            Phone.WaitForPage<Login>();
            // The log line confirms that the server received and accepted the reset request.
            Assert.Contains("recuperar_psw: ok", log.ToString());
        }

        [Fact]
        public void LoginPage_OpensTermsHelpAndDebugSettings_WhoseUrlsApplyAtTheNextStart()
        {
            using var server = StubServer.Start();
            Phone.StartAtLogin(server);
            var model = Phone.LoginModel;

            Phone.Run(() => model.ViewLicenseAgreement.Execute(null));
            var terms = Phone.WaitForPage<LicenseAgreement>();
            Phone.WaitUntil(() => terms.IsLoaded);
            Phone.Run(() => terms.ConfirmCheckbox = true);
            // Opened from Login just to view the terms, the licence page cannot be accepted even
            // when loaded and ticked.
            Assert.False(Phone.Run(() => terms.Accept.CanExecute(null)));
            Phone.Run(() => terms.Navigation.PopAsync());

            Phone.Run(() => model.GetHelpCommand.Execute(null));
            // OpenedUris records opened links; the last one must be the support page.
            Assert.Equal(new Uri(Obbezo.Views.Resources.Login.urlSupportPage), HostPlatform.OpenedUris[^1]);

            Phone.Run(() => model.ShowDebugSettings.Execute(null));
            var settings = Phone.WaitForPage<DebugSettings>();
            // An invalid URL raises an alert and keeps the settings page open.
            Phone.Run(() => { settings.ServiceUrl = "no es una url"; settings.ApplyNewSettings.Execute(null); });
            var alert = Phone.Alert();
            Assert.Equal("La Url de servicios no es válida", alert.Message);
            alert.Answer(true);

            var serviceUri = new Uri(server.Url + "/otra/");
            // With valid URLs, applying returns to Login.
            Phone.Run(() => { settings.ServiceUrl = serviceUri.ToString(); settings.WebSocketUrl = server.WebSocketUri.ToString(); settings.ApplyNewSettings.Execute(null); });
            Phone.WaitForPage<Login>();

            // Clearing the overrides and calling Apply mimics the next start, where the saved
            // debug URLs become the current ones.
            ServerConfiguration.Current.OverrideServiceUri = null;
            ServerConfiguration.Current.OverrideWebSocketUri = null;
            DebugSettings.Apply();
            Assert.Equal(serviceUri, ServerConfiguration.Current.ServiceUri);
            Assert.Equal(server.WebSocketUri, ServerConfiguration.Current.WebSocketUri);
        }
    }
}
