/*
 * Inputs for a role-0 site access report: session, config, site details, access check result and
 * location. The timestamp here is a plain DateTime, not a DateTimeOffset.
 */
using System;

namespace ServiceDefinitions.Server
{
    public class SiteAccessReportArguments
    {
		public string Session { get; set; }
		public ObbezoConfigFile ConfigFile { get; set; }
		public SiteDetails SiteDetails { get; set; }
		public DateTime Timestamp { get; set; }
		public AccessCheckResult Access { get; set; }
		public UserLocation Location { get; set; }
	}
}
