/*
 * Describes an identity service: Login resolves to an IUserIdentity, alongside CurrentUser,
 * logout, password reset and auto-update flags keyed by a string and then by Platforms.
 */
using ServiceDefinitions;
using ServiceDefinitions.Server;
using System.Threading.Tasks;

namespace CyneRex.Security.Identity
{
    public interface IIdentityService
    {
        IUserIdentity CurrentUser { get; }

        Task<IUserIdentity> Login(string username, string password);
        Task<System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<Platforms, bool>>> GetAutoUpdateSettings();
        Task Logout();
        Task ForgotPassword(string username);
    }
}
