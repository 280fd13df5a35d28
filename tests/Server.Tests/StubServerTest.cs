using CyneRex.Security.Identity;
using CyneRex.Server;
using Stubs.Server;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
    /// <summary>
    /// Each test gets a fresh stub server on a free port, joined as the app joins it. The identity
    /// and server configuration are process-wide, so tests run one at a time.
    /// </summary>
    public abstract class StubServerTest : IDisposable
    {
        static StubServerTest()
        {
            Environment.SetEnvironmentVariable("MIRINEX_DATA", Directory.CreateTempSubdirectory("mirinex-server-tests").FullName);
            ServerConfiguration.Init();
        }

        protected readonly StubServer Server = StubServer.Start();
        protected readonly IdentityService Identity;

        protected StubServerTest()
        {
            ServerConfiguration.Current.OverrideServiceUri = Server.ServiceUri;
            IdentityService.Init(new ObbezoServer());
            Identity = new IdentityService();
        }

        protected async Task<T> Login<T>(string name, string password) where T : class, IUserIdentity
            => Assert.IsAssignableFrom<T>(await Identity.Login(name, password));

        public void Dispose()
        {
            IdentityService.Logout().Wait();
            Server.Dispose();
        }
    }
}
