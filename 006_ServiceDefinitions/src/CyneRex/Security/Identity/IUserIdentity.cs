/*
 * Base identity that every role interface extends. It carries session values, a role number, the
 * config file and the IObbezoServer that role default methods call, plus logout and company
 * lookups.
 */
using ServiceDefinitions.Server;
using System.Threading.Tasks;

namespace CyneRex.Security.Identity
{
	public interface IUserIdentity
	{
		string UserName { get; }
		string SessionID { get; }
		string AuthMtw { get; }
		int Role { get; }

		ObbezoConfigFile ConfigFile { get; }
		IObbezoServer Server { get; }

		Task Logout();
		Task<System.Collections.Generic.KeyValuePair<string, string>[]> GetCompanyList();
		Task<CompanyDetails> GetCompanyDetails(string companyId);
	}
}
