/*
 * Sets up the process once for the component tests: a fresh data folder, the host platform, the
 * server configuration and an identity service registered with the dependency provider. Start
 * points the configuration at a stub server, logs the user in synchronously and creates a bare
 * Forms Application with the shared resources on the loop thread. Screens built afterwards can
 * then resolve styles and the session. Run marshals work onto the host loop, WaitFor polls a value
 * there until it is non-null, and SiteScreen counts how often its data is fetched.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CyneRex.Security.Identity;
using CyneRex.Server;
using Obbezo.Components.QRScanner.ViewModels;
using Obbezo.Resources;
using ServiceDefinitions.Server;
using SolviTro.Core.Infraestructure.PicoIoC;
using Stubs.Host;
using Stubs.Server;
using Xamarin.Forms;
using Xunit;

// Forms, the server configuration and the session are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Components.Tests
{
    /// <summary>
    /// The host phone with the services the app registers, once per run, on a fresh data folder.
    /// </summary>
    static class Phone
    {
        /// <summary>
        /// A static constructor runs once before Phone's first use, so all tests share this folder
        /// and these registrations.
        /// </summary>
        static Phone()
        {
            // A new Guid per run keeps data stored by earlier runs out of this one.
            Environment.SetEnvironmentVariable("MIRINEX_DATA", Path.Combine(Path.GetTempPath(), "mirinex-components-tests-" + Guid.NewGuid().ToString("N")));
            HostPlatform.Init();
            ServerConfiguration.Init();
            IdentityService.Init(new ObbezoServer());
            DependencyProvider.Current.Register<IIdentityService>(new IdentityService());
            DependencyProvider.Current.Register<IServerConfiguration>(ServerConfiguration.Current);
        }

        public static IIdentityService Identity => DependencyProvider.Current.Resolve<IIdentityService>();

        /// <summary>
        /// A new app pointed at the server, with the user logged in.
        /// </summary>
        public static IRole1User Start(StubServer server, string user, string password)
        {
            ServerConfiguration.Current.OverrideServiceUri = server.ServiceUri;
            ServerConfiguration.Current.OverrideWebSocketUri = server.WebSocketUri;
            // Blocks until login finishes; the cast throws InvalidCastException if the user is not
            // an IRole1User.
            var identity = (IRole1User)Identity.Login(user, password).GetAwaiter().GetResult();
            Run(() =>
            {
                // Creating the Application on the loop makes it Application.Current for the views
                // the tests build.
                var app = new Application();
                app.Resources.MergedDictionaries.Add(new AppShared());
                app.Resources.Add("ButtonBackgroundColor", Color.FromHex("#2B59A2"));
            });
            return identity;
        }

        /// <summary>
        /// Pictures come from the data folder beside the test binaries, and showing one is awaited
        /// until it completes.
        /// </summary>
        public static void Show(string picture) => HostCamera.Show(Path.Combine(AppContext.BaseDirectory, "data", picture)).Wait();

        public static T Run<T>(Func<T> func) => HostPlatform.Loop.Invoke(func);

        public static void Run(Action action) => HostPlatform.Loop.Invoke(action);

        public static T WaitFor<T>(Func<T> value) where T : class
        {
            // 1500 tries with a 20 ms pause each give about 30 s, plus the time each check takes
            // on the loop.
            for (var i = 0; i < 1500; i++)
            {
                if (Run(value) is T found)
                    return found;
                Thread.Sleep(20);
            }
            throw new TimeoutException("The app did not get there.");
        }

        /// <summary>
        /// A true condition maps to "", which is non-null, so WaitFor returns.
        /// </summary>
        public static void WaitUntil(Func<bool> condition) => WaitFor(() => condition() ? "" : null);
    }

    /// <summary>
    /// A site access screen whose data comes from the server, as the app's screens get it.
    /// </summary>
    class SiteScreen : SiteAccessMenuViewModelBase<IRole1User>
    {
        /// <summary>
        /// Counts calls to OnUpdateData, one for each download attempt.
        /// </summary>
        public int Downloads;

        public SiteScreen() : base(Phone.Identity) { }

        /// <summary>
        /// Switches the base's Online flag off, as when the phone has no connection.
        /// </summary>
        public void GoOffline() => Online = false;

        protected override async Task<SiteDetails> OnUpdateData(SiteDetails current, bool forced)
        {
            // Counted before awaiting, so a failed download still counts.
            Downloads++;
            return await User.GetSiteDetails();
        }
    }
}
