using Newtonsoft.Json;
using ServiceDefinitions;
using ServiceDefinitions.Server;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneRex.Security.Identity
{
	/// <summary>
	/// This represents a Role0 user.
	/// </summary>
	internal class Role0User : Common01Roles, IRole0User
	{		
		/// <summary>
		/// The config file is fetched straight after construction because IsValid requires it; a
		/// user without one would be discarded on the next start-up.
		/// </summary>
		public static async Task<UserIdentity> Create(IdentityService service, string username, ILoginServiceResult result)
		{
			Role0User newUser = new (service, username, result);
			newUser.ConfigFile = await IdentityService.Server.GetConfigFile(newUser);
			return newUser;
		}

		/// <summary>
		/// This constructor is for deserialization only.
		/// </summary>
		[JsonConstructor]
		Role0User() : base() { }

		/// <summary>
		/// This constructor is used after a login.
		/// </summary>
		Role0User(IIdentityService service, string username, ILoginServiceResult result) : base(service, username, result) { }

		/// <summary>
		/// This implements the query relying on our base class <see cref="IObbezoServer"/> access. The response is then directly passed back to the caller.
		/// </summary>
		public override Task<KeyValuePair<string, string>[]> GetCompanyList() => IdentityService.Server.GetSiteList(this);
	}
}
