using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ServiceDefinitions;
using ServiceDefinitions.Server;

namespace CyneRex.Security.Identity
{
	/// <summary>
	/// This represents a end-user (Role2) with regular device access to send punch requests to
	/// the OBBEZO Server.
	/// </summary>
	internal class Role2User : UserIdentity, IRole2User
	{
		public static async Task<UserIdentity> Create(IdentityService service, string username, ILoginServiceResult result)
		{
			// Config file is required by IsValid, so it is loaded before returning the new user.
			Role2User newUser = new (service, username, result);
			newUser.ConfigFile = await IdentityService.Server.GetConfigFile(newUser);
			return newUser;
		}

		/// <summary>
		/// This constructor is for deserialization only.
		/// </summary>
		[JsonConstructor]
		Role2User() : base() { }

		/// <summary>
		/// This constructor is used after a login.
		/// </summary>
		Role2User(IIdentityService service, string username, ILoginServiceResult result) : 
			base(service, username, result) { }

		/// <summary>
		/// This returns a list of all companies the current user is connected to in the form of a
		/// key-value pair.
		/// </summary>
		/// <returns>Site or company names.</returns>
		public override Task<KeyValuePair<string, string>[]> GetCompanyList() => IdentityService.Server.GetCompanyList(this);

		/// <summary>
		/// This returns the details of the given company.
		/// </summary>
		/// <returns>Company details.</returns>
		public override Task<CompanyDetails> GetCompanyDetails(string companyId) => IdentityService.Server.GetCompanyDetails(this, companyId);

		#region IObbezoRole2User

		/// <summary>
		/// This returns the raw punch request content for the credentials and site identifications given by the supplied arguments structure.
		/// </summary>
		public string BuildPunchRequestContent(PunchArguments arguments)
		{
			if (arguments is null)
				throw new ArgumentNullException(nameof(arguments));
			// Always overwrites the session and config file with this user's, unlike the Role0 and
			// Role1 path, which keeps caller values. The arguments object is changed in place.
			arguments.Session = this.SessionID;
			arguments.ConfigFile = this.ConfigFile;
			return IdentityService.Server.BuildPunchRequestContent(arguments);
		}

		/// <summary>
		/// This sends a punch request to the service for the credentials and site identifications given by the supplied arguments structure.
		/// </summary>
		public Task Punch(PunchArguments arguments)
		{
			if (arguments is null)
				throw new ArgumentNullException(nameof(arguments));
			// Same overwrite as BuildPunchRequestContent, so sent content matches built content.
			arguments.Session = this.SessionID;
			arguments.ConfigFile = this.ConfigFile;
			return IdentityService.Server.Punch(arguments);
		}

		/// <summary>
		/// This asks the Server to update the Role2 user's profile picture with the given bytes containing a JPEG representing
		/// the desired picture to use from here on out.
		/// </summary>
		/// <param name="jpegData">JPEG image to use as profile picture.</param>
		public Task SetUserPicture(byte[] jpegData)
		{
			// Only null is rejected; the bytes are passed on unchecked.
			if (jpegData is null)
				throw new ArgumentNullException(nameof(jpegData));
			return IdentityService.Server.SetUserPicture(this, jpegData);
		}

		/// <summary>
		/// Gets all site access history for the current user between the given start and end dates.
		/// </summary>
		/// <param name="startTime">Start date and time.</param>
		/// <param name="endTime">End date and time.</param>
		/// <returns>An array of site access details for the given user.</returns>
		public Task<IUserLogEntry[]> GetUserLog(DateTime startTime, DateTime endTime) => IdentityService.Server.GetUserLog(this, startTime, endTime);

		/// <summary>
		/// Returns a structure that indicates whether the user is likely inside a company/site or not.
		/// </summary>
		/// <returns>User state.</returns>
		public Task<ICurrentUserState> GetUserState() => IdentityService.Server.GetUserState(this);
		#endregion IObbezoRole2User
	}
}
