/*
 * Role-1 users fetch their site details through Server, passing themselves and no site id.
 */
using ServiceDefinitions.Server;
using System.Threading.Tasks;

namespace CyneRex.Security.Identity
{
    public interface IRole1User : IUserIdentity, IFacialRecognitionUser
    {
        Task<SiteDetails> GetSiteDetails() => Server.GetSiteDetails(this);
    }
}
