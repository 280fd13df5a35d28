/*
 * Read-only document entry with ids, display names and optional extra text; SiteDetails builds
 * these.
 */
namespace ServiceDefinitions.Server
{
	public interface IDocument
	{
		int ID { get; }
		int StatusID { get; }
		string DocumentName { get; }
		string StatusName { get; }
		string Extra { get; }
	}
}
