// Stands in for the phone's app store: it offers the version named by MIRINEX_STORE_VERSION (none
// while unset), newer when it is above the running MiriNex assembly's, and reports each update it is
// asked for, as the host does for the addresses it opens.
using System;
using System.Threading.Tasks;
using Obbezo.Services;

namespace Stubs.Host
{
    public class HostAppStore : IAppStore
    {
        public static event Action<Version> UpdateRequested;

        private static Version Offered => Version.TryParse(Environment.GetEnvironmentVariable("MIRINEX_STORE_VERSION"), out var version) ? version : null;

        public Task<bool> HasNewerVersion() => Task.FromResult(Offered > typeof(MiriNex.App).Assembly.GetName().Version);

        public void Update() => UpdateRequested?.Invoke(Offered);
    }
}
