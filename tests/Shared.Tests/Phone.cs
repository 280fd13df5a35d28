/*
 * Shared harness for the UI tests. The static constructor runs once per process: it points the
 * data folder at a fresh temp path that is deleted on exit, initialises the host, server
 * configuration and identity, and registers the identity service and a version-1 licence.
 * StartAtLogin aims the configuration at a given stub server and shows a TestApp on the Login
 * page. Every UI read or command goes through Run on the host loop, and WaitFor polls until the
 * app reaches an expected state. TestApp counts FlowComplete calls, which tests use to detect that
 * a flow has ended.
 */
using System;
using System.IO;
using System.Threading;
using CyneRex.Security.Identity;
using CyneRex.Server;
using Obbezo.Infraestructure.ViewModels;
using Obbezo.Resources;
using Obbezo.Services;
using SolviTro.Core.Infraestructure.PicoIoC;
using Stubs.Host;
using Stubs.Server;
using Xamarin.Forms;
using Xunit;

// Forms, the server configuration and the session are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shared.Tests
{
    /// <summary>
    /// The host phone with this layer's services set up as the app does, once per run, on a fresh
    /// data folder.
    /// </summary>
    static class Phone
    {
        static Phone()
        {
            var data = Path.Combine(Path.GetTempPath(), "mirinex-shared-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MIRINEX_DATA", data);
            // The data folder is removed with all its contents when the process exits.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(data, true);
            HostPlatform.Init();
            ServerConfiguration.Init();
            IdentityService.Init(new ObbezoServer());
            DependencyProvider.Current.Register<IIdentityService>(new IdentityService());
            DependencyProvider.Current.Register<ILicenseAgreement>(new TestLicense(1));
        }

        /// <summary>
        /// A new app pointed at the server, whose login page is on screen.
        /// </summary>
        public static TestApp StartAtLogin(StubServer server)
        {
            ServerConfiguration.Current.OverrideServiceUri = server.ServiceUri;
            ServerConfiguration.Current.OverrideWebSocketUri = server.WebSocketUri;
            HostPlatform.WebRoot = new Uri(server.Url);
            // The app and its page are built inside Run, so they are created on the host loop.
            return Run(() => new TestApp { MainPage = new NavigationPage(new Obbezo.Views.Login()) });
        }

        /// <summary>
        /// This reads the Login page's binding context and holds only while Login is the root of
        /// the NavigationPage.
        /// </summary>
        public static LoginViewModel LoginModel => Run(() => (LoginViewModel)((NavigationPage)Application.Current.MainPage).RootPage.BindingContext);

        public static T Run<T>(Func<T> func) => HostPlatform.Loop.Invoke(func);

        public static void Run(Action action) => HostPlatform.Loop.Invoke(action);

        /// <summary>
        /// Polls on the loop every 20 ms, up to 1,500 times (about 30 seconds), until the value is
        /// non-null.
        /// </summary>
        public static T WaitFor<T>(Func<T> value) where T : class
        {
            for (var i = 0; i < 1500; i++)
            {
                if (Run(value) is T found)
                    return found;
                Thread.Sleep(20);
            }
            throw new TimeoutException("The app did not get there.");
        }

        /// <summary>
        /// The condition is mapped to "" or null, so WaitFor's non-null check serves as a boolean
        /// wait.
        /// </summary>
        public static void WaitUntil(Func<bool> condition) => WaitFor(() => condition() ? "" : null);

        public static T WaitForPage<T>() where T : Page => WaitFor(() => HostPlatform.VisiblePage as T);

        /// <summary>
        /// Waits up to 30 seconds for an alert; a null result means none was shown.
        /// </summary>
        public static HostAlert Alert() => HostPlatform.WaitForAlert(TimeSpan.FromSeconds(30)) ?? throw new TimeoutException("No alert was shown.");
    }

    class TestApp : Application, IFlowNotification
    {
        /// <summary>
        /// This count rises by one on each FlowComplete, and tests wait for it to reach a target.
        /// </summary>
        public int FlowsCompleted;

        public TestApp()
        {
            Resources.MergedDictionaries.Add(new AppShared());
            Resources.Add("ButtonBackgroundColor", Color.FromHex("#2B59A2"));
        }

        void IFlowNotification.FlowComplete() => FlowsCompleted++;
    }

    class TestLicense : ILicenseAgreement
    {
        /// <summary>
        /// Version is what the licence page remembers once accepted: after accepting 3, version 3
        /// is not asked again but version 4 is.
        /// </summary>
        public TestLicense(int version) => Version = version;

        public int Version { get; }
        public Uri LicenseAgreementSource { get; } = new Uri("https://www.vendor-docs.example/terms/TermsAndConditions_App.htm");
    }
}
