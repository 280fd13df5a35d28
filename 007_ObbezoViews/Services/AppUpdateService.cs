using System;
using System.Threading.Tasks;
using CyneRex.Security.Identity;
using Obbezo.Infraestructure.ViewModels;
using Obbezo.Views;
using ServiceDefinitions;
using SolviTro.Core.Infraestructure.PicoIoC;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.Services
{
    /// <summary>
    /// Shows the AppUpdate page in place of the app's flow when the server's auto-update setting of
    /// this app on the running platform is on and the store offers a newer version. Without a
    /// registered IAppStore no newer version is known.
    /// </summary>
    public class AppUpdateService : IAppUpdateService
    {
        private readonly string AppName;
        private readonly IIdentityService IdentityService;

        /// <param name="appName">The app's key in the auto-update settings.</param>
        public AppUpdateService(string appName, IIdentityService identityService)
        {
            AppName = appName;
            IdentityService = identityService;
        }

        private static IAppStore Store => DependencyProvider.Current.TryResolve<IAppStore>();

        public async Task VerifyAppUpdates(IFlowNotification navigationFlow)
        {
            // A failed settings call yields no settings, which leaves the flow as it is.
            var settings = await IdentityService.GetAutoUpdateSettings();
            var active = settings.TryGetValue(AppName, out var platforms)
                && Enum.TryParse(Device.RuntimePlatform, out Platforms platform)
                && platforms.TryGetValue(platform, out var on) && on;

            if (active && Store is IAppStore store && await store.HasNewerVersion())
                MainThread.BeginInvokeOnMainThread(() => ((Application)navigationFlow).MainPage = new AppUpdate(this));
        }

        public void UpdateNow() => Store?.Update();
    }
}
