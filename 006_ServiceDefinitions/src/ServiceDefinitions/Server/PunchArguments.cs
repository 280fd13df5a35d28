/*
 * Inputs for a role-2 punch: operation, session, config, company, timestamp with offset, location
 * and optional confirmation info.
 */
using System;

namespace ServiceDefinitions.Server
{
    public class PunchArguments
    {
		public PunchOperation Operation { get; set; }
		public string Session { get; set; }
		public ObbezoConfigFile ConfigFile { get; set; }
		public CompanyDetails Company { get; set; }
		public DateTimeOffset Timestamp { get; set; }
        public UserLocation Location { get; set; }
        public int? ConfirmationInfo { get; set; }
    }
}
