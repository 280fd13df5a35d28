/*
 * Outcome of a site access check: the user's data, whether access was granted, the direction, and
 * an optional temperature.
 */
using SolviTro.Core.Extensions;
using System.Collections.Generic;

namespace ServiceDefinitions.Server
{
    public class AccessCheckResult
    {
        /// <summary>
        /// Reads the "suj" entry and shows "-" when UserData is null or the lookup yields null.
        /// </summary>
        public string Name => UserData?.TryGetValue("suj") ?? "-";

        public Dictionary<string, string> UserData { get; set; }
        public bool Granted { get; set; }
        public bool IsEntering { get; set; }
        public double? Temperature { get; set; }
    }
}
