/*
 * Adds site-access operations for role-0 users. Implementers supply punching with
 * SiteAccessReportArguments and building its request text. Default methods forward to Server with
 * this user for the access-list page, the employee page and site details.
 */
using ServiceDefinitions.Server;
using System;
using System.Threading.Tasks;

namespace CyneRex.Security.Identity
{
    public interface IRole0User : IUserIdentity, IFacialRecognitionUser
    {
        Task Punch(SiteAccessReportArguments arguments);

        string BuildPunchRequest(SiteAccessReportArguments arguments);

        Uri GetAccessListWebPage(string siteId) => Server.GetAccessListWebPage(this, siteId);
        Uri GetEmployeeDetailsPage(string workerId) => Server.GetEmployeeDetailsPage(this, workerId);

        Task<SiteDetails> GetSiteDetails(string siteId, SiteDetails currentDetails)
            => Server.GetSiteDetails(this, siteId, currentDetails);
    }
}
