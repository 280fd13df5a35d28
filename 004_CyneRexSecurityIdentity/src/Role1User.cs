using Newtonsoft.Json;
using ServiceDefinitions;
using ServiceDefinitions.Server;
using System;
using System.Threading.Tasks;

namespace CyneRex.Security.Identity
{
	/// <summary>
	/// This represents a Role1 user.
	/// </summary>
	internal class Role1User : Common01Roles, IRole1User 
	{
		/// <summary>
		/// Like the other roles, a user is only returned once its config file has arrived, keeping
		/// the restored object valid.
		/// </summary>
		public static async Task<UserIdentity> Create(IdentityService service, string username,
			ILoginServiceResult result)
		{
			Role1User newUser = new (service, username, result);
			newUser.ConfigFile = await IdentityService.Server.GetConfigFile(newUser);
			return newUser;
		}

		/// <summary>
		/// This constructor is for deserialization only.
		/// </summary>
		[JsonConstructor]
		Role1User() : base() { }

		/// <summary>
		/// This constructor is used after a login.
		/// </summary>
		Role1User(IIdentityService service, string username, ILoginServiceResult result) : 
			base(service, username, result) { }
	}
}
