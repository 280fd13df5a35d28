/*
 * Role-2 user operations: punching with PunchArguments, building its request content, uploading a
 * JPEG picture, and reading the user log between two dates and the current state.
 */
using ServiceDefinitions.Server;
using System;
using System.Threading.Tasks;

namespace CyneRex.Security.Identity
{
	public interface IRole2User : IUserIdentity
	{
		Task Punch(PunchArguments arguments);
		string BuildPunchRequestContent(PunchArguments arguments);
		Task SetUserPicture(byte[] jpegData);
		Task<IUserLogEntry[]> GetUserLog(DateTime startDate, DateTime endDate);
		Task<ICurrentUserState> GetUserState();
	}
}
