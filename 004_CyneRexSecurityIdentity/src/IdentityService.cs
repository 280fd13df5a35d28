using SolviTro.Core.Extensions;
using ServiceDefinitions;
using ServiceDefinitions.Server;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CyneRex.Security.Identity
{
	/// <summary>
	/// Keeps the server proxy and the current user in static fields, so every instance shares one
	/// session and Logout can be static.
	/// </summary>
	public class IdentityService : IIdentityService
	{
		#region Private variables
		/// <summary>
		/// This contains the current user, if any user is logged in. In this case the client can directly communicate with the server
		/// without any further authentication.
		/// 
		/// Upon construction we attempt to read this from persistent storage (see Preferences) without<para/>
		/// doing any real security checks.
		/// </summary>
		static UserIdentity _currentUser;
		#endregion Private variables

		#region Internals

		/// <summary>
		/// This contains the Proxy object that gives access to the server component. It is set by <see cref="Init"/>.
		/// </summary>
		static IObbezoServer _server;

		/// <summary>
		/// This gets the server reference.
		/// </summary>
		/// <exception cref="InvalidProgramException">Thrown if the service hasn't been initialized yet.</exception>
		internal static IObbezoServer Server => _server ?? throw new InvalidProgramException($"Server is not configured - Call {nameof(IdentityService)}.{nameof(Init)}() first.");
		#endregion Properties

		#region Constructors
		/// <summary>
		/// This constructor requires <see cref="Init"/> to have been called first.
		/// </summary>
		public IdentityService()
		{
			// Fails fast here so Server is never null once an instance exists.
			if (_server == null)
				throw new InvalidOperationException($@"Call {nameof(IdentityService)}.{nameof(Init)}() first.");
			
		}
		#endregion Constructors

		#region Public support methods

		/// <summary>
		/// This must be called before any instances of <see cref="IdentityService"/> can be created.
		/// </summary>
		/// <param name="server">Proxy to server component.</param>
		public static void Init(IObbezoServer server)
		{
			_server = server ?? throw new ArgumentNullException(nameof(server));
			// Any storage or deserialization failure is swallowed; start-up then proceeds with no
			// logged-in user.
			try
			{
				string json = Preferences.Get("_userIdentity", string.Empty);
				// A stored user missing a user name, session or config file is dropped, so
				// CurrentUser stays null rather than holding a half-restored session.
				_currentUser = Deserialize(json)?.Map(cu => cu.IsValid ? cu : null);
			}
			catch (Exception)
			{
			}
		}
		#endregion Public support methods

		#region IIdentityService
		/// <summary>
		/// This returns information about the current user. If null, no user is currently logged in. Otherwise,
		/// the user can send requests to the backend server service without any further authentication.
		/// </summary>
		public IUserIdentity CurrentUser => _currentUser;

		/// <summary>
		/// Reads the JSON twice: first as the base type to get Role, then as the matching subclass
		/// so role-specific members are restored. An unknown role, or a failed cast, falls back to
		/// the base object. Empty or whitespace JSON yields null.
		/// </summary>
		internal static UserIdentity Deserialize(string json) =>
			json.NullIfEmptyOrWhitespace()?.Map(s => s.DeserializeAs<UserIdentity>())?.Map(baseUser =>
				((baseUser.Role switch
				{
					(int)Role.Role0 => json.DeserializeAs<Role0User>(),
					(int)Role.Role1 => json.DeserializeAs<Role1User>(),
					(int)Role.Role2 => json.DeserializeAs<Role2User>(),
					_ => baseUser
				}) as UserIdentity) ?? baseUser);

		/// <summary>
		/// Logs the given user into the server.
		/// 
		/// This will change the CurrentUser property if successful and persists the user state to the preferences.
		/// </summary>
		/// <param name="username">User name</param>
		/// <param name="password">Password.</param>
		public async Task<IUserIdentity> Login(string username, string password)
		{
			if (string.IsNullOrWhiteSpace(username))
				throw new ArgumentNullException(nameof(username));
			if (password is null)
				throw new ArgumentNullException(nameof(password));

			var resp = await Server.Login(username, password);
			// Role-specific Create also fetches the config file, so a login is only complete after
			// that second server call succeeds; if it throws, the previous user is kept.
			_currentUser = await resp.Role.Map(r => r switch
			{
				(int)Role.Role0 => Role0User.Create(this, username, resp),
				(int)Role.Role1 => Role1User.Create(this, username, resp),
				(int)Role.Role2 => Role2User.Create(this, username, resp),
				_ => Task.FromResult<UserIdentity>(new UserIdentity(this, username, resp))
			});
			// Persisting is best-effort: a failed write leaves the user logged in for this run
			// only, and the next start-up restores no user.
			try { Preferences.Set("_userIdentity", _currentUser.Serialize()); } catch (Exception) { }
			return _currentUser;
		}
			
		/// <summary>
		/// This logs the user out in a silent fashion. The CurrentUser member is freed regardless of outcome, per-contract.
		/// </summary>
		public static async Task Logout()
		{
			try
			{
				// Removes the stored session before contacting the server, so a failed or slow
				// server logout still leaves the device logged out.
				Preferences.Remove("_userIdentity");
				// The Server getter throws rather than returning null when Init was never called;
				// that exception is absorbed by the catch below.
				if (Server is not null && _currentUser is not null)
					await Server.Logout(_currentUser.SessionID);
			}
			catch (Exception)
			{	// Intentional; presume it's done for all practical considerations.
			}
			finally
			{
				_currentUser = null;
			}
		}
		/// <summary>
		/// Explicit interface member forwards to the static method, so all instances share the same
		/// logout.
		/// </summary>
		Task IIdentityService.Logout() => Logout();

		/// <summary>
		/// This sends the server our desire to reset the user's password. The user should receive an email with more information to take the next step.
		/// </summary>
		/// <param name="username">User name (I.e. the email address the user supplied the admins at account creation).</param>
		public async Task ForgotPassword(string username)
		{
			// Whitespace-only names are rejected before any server call.
			if (username.IsNullOrWhitespace())
				throw new ArgumentNullException(nameof(username));
			await Server.ForgotPassword(username);
		}

		public Task<Dictionary<string, Dictionary<Platforms, bool>>> GetAutoUpdateSettings() => Server.GetAutoUpdateSettings();
		#endregion IIdentityService
	}
}
