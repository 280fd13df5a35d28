/*
 * What a server login returns: session id, role number and AuthMtw value.
 */
namespace ServiceDefinitions.Server
{
	public interface ILoginServiceResult
	{
		string SessionID { get; }
		int Role { get; }
		string AuthMtw { get; }
	}
}
