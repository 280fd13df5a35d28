using SolviTro.Core.Infraestructure.PicoIoC;
using Obbezo.Services;
using Obbezo.Infraestructure.Imaging;
using CyneRex.Security.Identity;
using CyneRex.Server;
using Obbezo.Views;
using ServiceDefinitions.Server;


namespace MiriNex
{
    public class AppDependencyConfigurator : IDependencyInitializer
    {

        /// <summary>
        /// Sets up the server configuration (with any stored debug override) and the identity
        /// service, then registers the services App resolves; optional ones come from the platform.
        /// </summary>
        public void AddDependencies(DependencyProvider provider)
        {
            ServerConfiguration.Init();
            DebugSettings.Apply();
            IdentityService.Init(new ObbezoServer());
            var identityService = new IdentityService();

            provider.Register<IServerConfiguration>(ServerConfiguration.Current);
            provider.Register<IIdentityService>(identityService);
            provider.Register<ILicenseAgreement>(new Services.LicenseAgreement());
            provider.Register<IAppUpdateService>(new AppUpdateService("MiriNex", identityService));
            provider.Register<IImageResizer>(new ImageResizer());
        }
    }
}
