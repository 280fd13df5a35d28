/*
 * End-to-end tests that drive the whole app through Kiosk against a stub server started per test:
 * they start or log into the app, tap labels on the text screen, and show QR pictures or photos to
 * the host camera. After each step they wait for a page, a screen text or a server log line before
 * checking it. Forms, the services, the session and the data folder are shared by the whole
 * process, and the tests run one at a time in written order. The first test therefore sees a fresh
 * folder with the terms still pending, and later ones reach Login through Kiosk.LogIn, which
 * accepts the terms if needed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using CyneRex.Security.Identity;
using CyneRex.Server;
using MiriNex.Resources;
using MiriNex.Views;
using MiriNex.Views.Panels;
using MiriNex.Views.Resources;
using Obbezo.Components.FacialRecognition.Panels;
using Obbezo.Infraestructure.Imaging;
using Obbezo.Services;
using Obbezo.Views;
using SolviTro.Core.Infraestructure.PicoIoC;
using Stubs.Host;
using Stubs.Server;
using Xunit;
using AddUserText = Obbezo.Components.FacialRecognition.Views.Resources.AddUser;

namespace MiriNex.Tests
{
    public class AppJobsTests
    {
        [Fact]
        public void FirstStart_ShowsTheTerms_WhoseAcceptanceLeadsToLoginAndIsRemembered()
        {
            // Disposing the server at the end of the method stops it, so each test talks to its
            // own instance.
            using var server = StubServer.Start();
            Kiosk.Start(server);
            var licence = Kiosk.On<LicenseAgreement>();
            // The terms arrive as a web page that loads after the page appears, so its text is
            // only on screen once IsLoaded is true.
            Kiosk.WaitUntil(() => licence.IsLoaded);
            Assert.Contains("[web page] Términos y condiciones de uso", Kiosk.Screen());

            // Checks the first item labelled "[ ]", the unticked box, which the accept button
            // needs.
            Kiosk.Act("check", "[ ]");
            Kiosk.Tap(Obbezo.Views.Resources.LicenseAgreement.cmdAccept);
            Kiosk.On<Login>();

            // Starting again on the same data folder without logging out shows the acceptance was
            // stored, since the terms page is skipped.
            Kiosk.Start(server);
            Kiosk.On<Login>();
        }

        [Fact]
        public void QRKiosk_LogsInToTheMainPage_WithQRStartSiteCaptionAndUserName()
        {
            using var server = StubServer.Start();
            // LogIn first logs out any session left by an earlier test, then types the credentials
            // and taps login.
            Kiosk.LogIn(server, "kiosco.qr", "qr1234");
            Kiosk.On<MainPage>();
            Kiosk.On<QRStart>();
            // The caption comes from site data fetched after the main page shows, so it is polled
            // rather than asserted at once.
            Kiosk.WaitUntil(() => Kiosk.Screen().Contains("Obra Calle Mayor 12"));
            Assert.Contains(Role1MainPage.captionUserName + ": kiosco.qr", Kiosk.Screen());
        }

        [Fact]
        public void BadgeScan_LogsTheAccessAndShowsTheResult_ThenQRStartAgain()
        {
            using var server = StubServer.Start();
            // Logging starts before the login, so every call of this test's flow is captured.
            var log = Kiosk.Log(server);
            Kiosk.LogIn(server, "kiosco.qr", "qr1234");
            // The flow changes the screen on the main thread only.
            var model = (INotifyPropertyChanged)Kiosk.On<MainPage>().BindingContext;
            var offMainThread = false;
            // The handler is attached on the loop thread, and the flag is OR'ed, so one change
            // raised off that thread keeps it true.
            Kiosk.Run(() => model.PropertyChanged += (s, e) => offMainThread |= !HostPlatform.Loop.IsLoopThread);
            Kiosk.Tap(Role1MainPage.cmdScan);

            // Show waits for a camera that is not paused, then shows the QR picture for the code.
            Kiosk.Show("Q1001");
            var result = Kiosk.On<ScanResult>();
            Assert.True(result.IsEntering);
            Assert.Equal("Ana López Ruiz", result.WorkerName);
            Kiosk.On<QRStart>();
            // The punch reply is already logged once QRStart is back, while the web socket line
            // may come later and is polled.
            Assert.Contains("enviar_datos_time: ok", log());
            Kiosk.WaitUntil(() => log().Contains("wstime: Q1001 1"));
            // Checked last, after every screen change the scan caused has run.
            Assert.False(offMainThread);
        }

        [Fact]
        public void BadgeScan_TakesAPhoto_WhenTheConfigAsksForIt_AndSendsItResized()
        {
            using var server = StubServer.Start();
            var log = Kiosk.Log(server);
            Kiosk.LogIn(server, "kiosco.foto", "foto1234");
            Kiosk.Tap(Role1MainPage.cmdScan);
            Kiosk.Show("Q1002");
            Kiosk.Tap(AddUserText.cmdTakePhoto);

            Kiosk.On<PhotoBooth>();
            // A 1000 by 1000 noise bitmap is 54 + 3000 × 1000 bytes, far above 160000, so the
            // upload below must have been shrunk to fit.
            var photo = Kiosk.Noise(1000);
            Assert.True(new FileInfo(photo).Length > 160000);
            Kiosk.ShowFile(photo);
            // Tapping the camera area takes the photo.
            Kiosk.Tap("(tap area)");
            var result = Kiosk.On<ScanResult>();
            Assert.Equal("Jorge Martín Gil", result.WorkerName);
            Assert.NotNull(result.UserImage);
            var sent = Regex.Match(log(), @"foto Q1002: (\d+) bytes");
            Assert.True(sent.Success);
            // The sent photo must be between 128 and 160000 bytes, the same upper bound the facial
            // test resizes to.
            Assert.InRange(long.Parse(sent.Groups[1].Value), 128, 160000);
        }

        [Fact]
        public void BadgeScan_OfAWorkerInside_AsksAreYouLeaving()
        {
            using var server = StubServer.Start();
            Kiosk.LogIn(server, "kiosco.qr", "qr1234");
            Kiosk.Tap(Role1MainPage.cmdScan);
            Kiosk.Show("Q1004");
            // The first scan of this badge records an entry, so the worker is inside for the
            // second.
            Assert.True(Kiosk.On<ScanResult>().IsEntering);

            Kiosk.Tap(Role1MainPage.cmdScan);
            Kiosk.Show("Q1004");
            var alert = Kiosk.Alert();
            Assert.Equal(GlobalStrings.captionAreYouLeaving, alert.Message);
            // Answering yes to the leaving question turns the second scan into an exit.
            alert.Answer(true);
            Assert.False(Kiosk.On<ScanResult>().IsEntering);
        }

        [Fact]
        public void FacialMode_RecognizesARegisteredFace_AndReportsAnUnknownOne()
        {
            using var server = StubServer.Start();
            Kiosk.LogIn(server, "kiosco.rek", "rek1234");
            Kiosk.On<PhotoInstructions>();
            Kiosk.Tap(AddUserText.cmdTakePhoto);
            // Any QR picture serves as a face nobody has registered yet.
            Kiosk.Show("una cara cualquiera");
            Kiosk.Tap("(tap area)");
            Kiosk.WaitUntil(() => Kiosk.Screen().Contains("Rostro no reconocido"));

            // Registers the face directly through the logged-in user, after resizing it with the
            // resizer the app uses.
            var user = (IFacialRecognitionUser)DependencyProvider.Current.Resolve<IIdentityService>().CurrentUser;
            var resizer = DependencyProvider.Current.Resolve<IImageResizer>();
            user.RegisterUserPicture("R2001", resizer.Resize(File.ReadAllBytes(Kiosk.Picture("foto de Elena")), 160000, 40).Result).Wait();
            Kiosk.Tap(AddUserText.cmdTakePhoto);
            Kiosk.Show("foto de Elena");
            Kiosk.Tap("(tap area)");
            Assert.Equal("Elena Castro Mora", Kiosk.On<ScanResult>().WorkerName);
        }

        [Fact]
        public void AddUser_ScansTheBadge_TakesAndAcceptsThePhoto_AndUploadsIt()
        {
            using var server = StubServer.Start();
            var log = Kiosk.Log(server);
            Kiosk.LogIn(server, "kiosco.rek", "rek1234");
            // The button shows the add-user caption in upper case, so that is the label to tap.
            Kiosk.Tap(AddUserText.captionAddUser.ToUpperInvariant());
            Kiosk.Tap("Aceptar");
            Kiosk.Tap(AddUserText.cmdScan);
            Kiosk.Show("R2002");
            // The worker's name appears once the scanned badge has been looked up.
            Kiosk.WaitUntil(() => Kiosk.Screen().Contains("Pablo Ortega Ruiz"));

            Kiosk.Tap(AddUserText.cmdTakePhoto);
            Kiosk.Show("foto de Pablo");
            Kiosk.Tap("(tap area)");
            Kiosk.On<AcceptPhoto>();
            Kiosk.Tap("Aceptar");
            Kiosk.On<MainPage>();
            Kiosk.On<PhotoInstructions>();
            // Back on the main page with its photo instructions, the upload must already be logged
            // as successful.
            Assert.Contains("subir_foto_rek: ok", log());
        }

        [Fact]
        public void Logout_ReturnsToLogin()
        {
            using var server = StubServer.Start();
            Kiosk.LogIn(server, "kiosco.qr", "qr1234");
            Kiosk.Tap(Role1MainPage.cmdLogout);
            Kiosk.On<Login>();
            // Logging out also clears the identity service's current user.
            Assert.Null(DependencyProvider.Current.Resolve<IIdentityService>().CurrentUser);
        }

        [Fact]
        public void AnotherRole_GetsTheUnsupportedRolePage()
        {
            using var server = StubServer.Start();
            Kiosk.LogIn(server, "control.obras", "obras1234");
            Kiosk.On<UnsupportedRole>();
        }

        [Fact]
        public void Restart_KeepsTheSession()
        {
            using var server = StubServer.Start();
            Kiosk.LogIn(server, "kiosco.qr", "qr1234");
            Kiosk.On<MainPage>();

            // Re-initialising the identity service with a new server object forces the session to
            // come back from what was stored, not from memory.
            IdentityService.Init(new ObbezoServer());
            Kiosk.Start(server);
            Kiosk.On<MainPage>();
            Assert.Contains(Role1MainPage.captionUserName + ": kiosco.qr", Kiosk.Screen());
        }

        [Fact]
        public void NewerStoreVersion_ShowsTheUpdatePage_WhoseButtonReachesTheStore()
        {
            using var server = StubServer.Start();
            // No session, so the flow that follows the update check would end on Login.
            IdentityService.Logout().Wait();
            var updates = new List<Version>();
            HostAppStore.UpdateRequested += updates.Add;
            // With this variable at 99.0, the test expects the start to land on the update page.
            Environment.SetEnvironmentVariable("MIRINEX_STORE_VERSION", "99.0");
            try
            {
                Kiosk.Start(server);
                Kiosk.On<AppUpdate>();
                Kiosk.Tap(Obbezo.Views.Resources.AppUpdate.UpdateNow);
                // Exactly one update request, carrying the store's version.
                Assert.Equal(new Version(99, 0), Assert.Single(updates));
            }
            finally
            {
                // Cleared in finally so a failing step does not leave a newer version for later
                // starts.
                Environment.SetEnvironmentVariable("MIRINEX_STORE_VERSION", null);
                HostAppStore.UpdateRequested -= updates.Add;
            }

            // With no newer version the check leaves the usual flow on screen.
            var app = Kiosk.Start(server);
            // Running the check again and awaiting it, then still finding Login, shows the check
            // leaves the screen alone when there is no newer version.
            DependencyProvider.Current.Resolve<IAppUpdateService>().VerifyAppUpdates(app).Wait();
            Kiosk.On<Login>();
        }
    }
}
