using SolviTro.Core.Extensions;
using Newtonsoft.Json;
using ServiceDefinitions.Server;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneRex.Security.Identity
{
	/// <summary>
	/// This represents a user of the CyneRex application in its most basic levels. All users into the Server have
	/// at least this.
	/// </summary>
	internal class UserIdentity : IUserIdentity
	{
		#region Protected ctor
		/// <summary>
		/// This constructor is to mainly  facilitate deserialization from our Preferences.
		/// </summary>
		protected UserIdentity()
		{
			// Empty rather than null so IsValid can inspect these after deserialization; empty
			// still counts as invalid.
			this.UserName = string.Empty;
			this.SessionID = string.Empty;
			this.AuthMtw = string.Empty;
		}

		/// <summary>
		/// Null for deserialized users, since the parameterless constructor never sets it; Logout
		/// checks for that.
		/// </summary>
		readonly IIdentityService identityService;
		#endregion Protected ctor

		#region Internal ctor
		/// <summary>
		/// This constructor is used internallly only after having first put the user through a login process. The user's password is never
		/// actually saved to this object to avoid having it in our Preferences directory.
		/// </summary>
		/// <param name="service">Service to tie this user to.</param>
		/// <param name="username">Access username</param>
		/// <param name="result">Input from service named Login.</param>
		internal UserIdentity(IIdentityService service, string username, ILoginServiceResult result)
		{
			identityService = service ?? throw new ArgumentNullException(nameof(service));
			// Whitespace-only user names are rejected just like null ones.
			UserName = username.NullIfEmptyOrWhitespace() ?? throw new ArgumentNullException(nameof(username));
			if (result is null)
				throw new ArgumentNullException(nameof(result));
			Role = result.Role;
			SessionID = result.SessionID;
			AuthMtw = result.AuthMtw;
		}
		#endregion Internal ctor

		#region IUserIdentity 

		/// <summary>
		/// This gets the login's actual user name (email address) as they login.
		/// </summary>
		public string UserName { get; set; }

		/// <summary>
		/// This gets the session reference the server keeps of this user's current access. The client is supposed to add this
		/// to every subsequent message.
		/// </summary>
		public string SessionID { get; set; }

		/// <summary>
		/// This represents the user's role in the system, as returned by the server at login.
		/// </summary>
		public int Role { get; set; }

		/// <summary>
		/// This represents the authentication value returned by the server at login.
		/// </summary>
		public string AuthMtw { get; set; }

		/// <summary>
		/// Company/site file we received from the server. This is the base for all requester activities.
		/// </summary>
		public ObbezoConfigFile ConfigFile { get; set; }

		/// <summary>
		/// This is a reference to the server that was set up by <see cref="IdentityService.Init"/>.
		/// </summary>
		[JsonIgnore]
		public IObbezoServer Server => IdentityService.Server;

		/// <summary>
		/// Determines whether the object has at least the essential elements of a user for us to work with.
		/// Returns true if it has a user name, a session and a config file.
		/// </summary>
		internal bool IsValid => UserName.IsNotNullOrWhitespace() && SessionID.IsNotNullOrWhitespace() && ConfigFile is object;

		/// <summary>
		/// This is an unsupported method for the generic <see cref="UserIdentity"/>.
		/// </summary>
		public virtual Task<KeyValuePair<string, string>[]> GetCompanyList() => throw new NotSupportedException();

		/// <summary>
		/// This is an unsupported method for the generic <see cref="UserIdentity"/>.
		/// </summary>
		public virtual Task<CompanyDetails> GetCompanyDetails(string companyId) => throw new NotSupportedException();

		/// <summary>
		/// This method will log the user out.
		/// </summary>
		public Task Logout() => identityService is null ? Task.CompletedTask : identityService.Logout();
		#endregion IUserIdentity Support
	}
}
