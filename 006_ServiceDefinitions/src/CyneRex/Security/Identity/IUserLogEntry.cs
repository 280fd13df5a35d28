/*
 * One user log row: description, date and time as text, with an optional punch operation and
 * timestamp.
 */
using ServiceDefinitions.Server;
using System;

namespace CyneRex.Security.Identity
{
	public interface IUserLogEntry
	{
		string Description { get; }
		string Date { get; }
		string Time { get; }
		PunchOperation? Operation { get; }
		DateTimeOffset? Timestamp { get; }
	}
}
