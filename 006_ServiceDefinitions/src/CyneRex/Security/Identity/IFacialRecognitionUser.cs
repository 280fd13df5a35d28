/*
 * Gives facial-recognition users default methods that each forward to the user's Server, passing
 * the user itself as the first argument, so implementers get these calls without writing them. The
 * obsolete overloads take loose values; the newer ones take request objects. Both reach the
 * matching IObbezoServer method.
 */
using ServiceDefinitions.Server;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneRex.Security.Identity
{
    public interface IFacialRecognitionUser : IUserIdentity
    {
        [System.Obsolete("Use LogUserAccess(arguments) instead")]
        Task<LogUserAccessResponse> LogUserAccess(Dictionary<string, string> userDetail, byte[] userPicture) => Server.LogUserAccess(this, userDetail, userPicture);
        Task<LogUserAccessResponse> LogUserAccess(LogUserAccessRequest arguments) => Server.LogUserAccess(this, arguments);
        Task RegisterUserPicture(string userCode, byte[] userPicture) => Server.RegisterUserPicture(this, userCode, userPicture);

        [System.Obsolete("Use RecognizeUser(arguments) instead")]
        Task<LogUserAccessResponse> RecognizeUser(string siteId, byte[] userPicture) => Server.RecognizeUser(this, siteId, userPicture);
        /// <summary>
        /// RecognizeUserArguments rejects a blank site id or a null image in its constructor, so
        /// those checks run before this call.
        /// </summary>
        Task<LogUserAccessResponse> RecognizeUser(RecognizeUserArguments arguments) => Server.RecognizeUser(this, arguments);
    }
}
