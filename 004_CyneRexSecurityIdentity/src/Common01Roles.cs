using SolviTro.Core.Extensions;
using Newtonsoft.Json;
using ServiceDefinitions;
using ServiceDefinitions.Server;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneRex.Security.Identity
{
	/// <summary>
	/// This was added to better be able to group Role0 and Role1 reference implementations.
	/// </summary>
	internal class Common01Roles : UserIdentity
	{
		#region Protected cctor
		/// <summary>
		/// This constructor is for deserialization.
		/// </summary>
		[JsonConstructor]
		protected Common01Roles() : base() { }

		/// <summary>
		/// This constructor is used after a login.
		/// </summary>
		protected Common01Roles(IIdentityService service,  string username, ILoginServiceResult result) :
			base(service, username, result) { }
		#endregion Protected cctor

		#region UserIdentity Support & Internals

		/// <summary>
		/// This returns a list of all sites the current user is connected to in the form of a
		/// key-value pair.
		/// </summary>
		/// <returns>Site or company names.</returns>
		public override Task<KeyValuePair<string, string>[]> GetCompanyList() => IdentityService.Server.GetSiteList(this);

		/// <summary>
		/// This returns the details of the given company.
		/// </summary>
		/// <returns>Company details.</returns>
		public override Task<CompanyDetails> GetCompanyDetails(string companyId) => IdentityService.Server.GetCompanyDetails(this, companyId);
		#endregion UserIdentity Support & Internals

		#region IObbezoRole0User

		/// <summary>
		/// This sends a punch request to the service for the credentials and site identifications contained in this user.
		/// </summary>
		public Task Punch(SiteAccessReportArguments arguments)
		{
			// A session already given by the caller wins; only an empty or whitespace one is
			// replaced by this user's session.
			arguments.Session = arguments.Session.NullIfEmptyOrWhitespace() ?? this.SessionID;
			// Likewise a caller-supplied config file is kept, and this user's is used only when
			// none is set.
			arguments.ConfigFile = arguments.ConfigFile ?? this.ConfigFile;
			// The arguments object is changed in place, so the caller sees the filled-in values
			// after the call.
			return IdentityService.Server.Punch(arguments);
		}

		/// <summary>
		/// This returns the raw punch request content we should send for a given access on-site.
		/// </summary>
		public string BuildPunchRequest(SiteAccessReportArguments arguments)
		{
			// Applies the same defaults as Punch so the built content matches what Punch would
			// send.
			arguments.Session = arguments.Session.NullIfEmptyOrWhitespace() ?? this.SessionID;
			arguments.ConfigFile = arguments.ConfigFile ?? this.ConfigFile;
			return IdentityService.Server.BuildPunchRequestContent(arguments);
		}

		#endregion IObbezoRole0User
	}
}
