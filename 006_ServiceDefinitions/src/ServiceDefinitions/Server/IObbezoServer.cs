/*
 * Server contract behind every identity. Login and Logout work with a session string. Most later
 * calls take the calling IUserIdentity, or a role-specific subtype, as the first argument. Role
 * interfaces forward their default methods here, passing themselves. Punching and request building
 * each come in two forms: PunchArguments, which matches role-2 users, and
 * SiteAccessReportArguments, which matches role-0 users. LogUserAccess and RecognizeUser keep
 * obsolete loose-value overloads beside their request-object versions.
 */
using CyneRex.Security.Identity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ServiceDefinitions.Server
{
    public interface IObbezoServer
    {
        Task<ILoginServiceResult> Login(string username, string password);
        Task Logout(string session);
        Task ForgotPassword(string username);
        Task<ObbezoConfigFile> GetConfigFile(IUserIdentity user);
        Task<KeyValuePair<string, string>[]> GetCompanyList(IUserIdentity user);
        Task<CompanyDetails> GetCompanyDetails(IUserIdentity user, string companyId);
        Task<KeyValuePair<string, string>[]> GetSiteList(IUserIdentity user, string search = null);

        /// <summary>
        /// There are two overloads: role-0 callers name a site and pass their current details,
        /// while role-1 callers pass only themselves.
        /// </summary>
        Task<SiteDetails> GetSiteDetails(IRole0User user, string siteId, SiteDetails currentDetails);
        Task<SiteDetails> GetSiteDetails(IRole1User user);
        
        Task Punch(PunchArguments arguments);
        Task Punch(SiteAccessReportArguments arguments);

        string BuildPunchRequestContent(PunchArguments arguments);
        string BuildPunchRequestContent(SiteAccessReportArguments arguments);

        Task<LogUserAccessResponse> LogUserAccess(IFacialRecognitionUser user, LogUserAccessRequest arguments);
        [Obsolete("Use LogUserAccess(user, arguments) instead")]
        Task<LogUserAccessResponse> LogUserAccess(IFacialRecognitionUser user, Dictionary<string, string> userDetail, byte[] userPicture);

        Uri GetAccessListWebPage(IUserIdentity user, string siteId);
        Uri GetEmployeeDetailsPage(IUserIdentity user, string workerId);
        Task SetUserPicture(IRole2User user, byte[] jpegData);
        Task<IUserLogEntry[]> GetUserLog(IRole2User user, DateTime startTime, DateTime endTime);

        Task RegisterUserPicture(IFacialRecognitionUser user, string userCode, byte[] userPicture);
        [Obsolete("Use RecognizeUser(user, arguments) instead")]
        Task<LogUserAccessResponse> RecognizeUser(IFacialRecognitionUser user, string siteId, byte[] userPicture);
        Task<LogUserAccessResponse> RecognizeUser(IFacialRecognitionUser user, RecognizeUserArguments arguments);

        Task<ICurrentUserState> GetUserState(IRole2User user);
        /// <summary>
        /// Takes no user argument, unlike the per-user calls above.
        /// </summary>
        Task<Dictionary<string, Dictionary<Platforms, bool>>> GetAutoUpdateSettings();
    }
}
