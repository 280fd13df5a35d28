/*
 * Builds the process-wide server settings, switching between two fixed sets of service and
 * web-socket URIs by whether a test environment is requested. Init must run before Current is
 * read, or Current throws. Each effective URI is the override when one is set, otherwise the
 * default.
 */
using ServiceDefinitions.Server;
using System;

namespace CyneRex.Server
{
    public class ServerConfiguration : IServerConfiguration
    {
        private static ServerConfiguration _current;
        public static IServerConfiguration Current
            => _current ?? throw new InvalidOperationException("Attempt to use ServerConfiguration without initializing first - use ServerConfiguration.Init().");


        public Uri DefaultServiceUri { get; }
        public Uri OverrideServiceUri { get; set; }
        /// <summary>
        /// Evaluated on every read, so setting or clearing OverrideServiceUri takes effect on the
        /// next request that reads ServiceUri.
        /// </summary>
        public Uri ServiceUri => OverrideServiceUri ?? DefaultServiceUri;
        public Uri DefaultWebSocketUri { get; }
        public Uri OverrideWebSocketUri { get; set; }
        public Uri WebSocketUri => OverrideWebSocketUri ?? DefaultWebSocketUri;
        public bool Trace { get; set; }

        public static void Init() => Init(testEnvironment: false);

        public static void Init(bool testEnvironment)
        {
            // Each call replaces the whole instance, so overrides and Trace set on the previous
            // one are lost.
            _current = new ServerConfiguration(testEnvironment);
        }

        private ServerConfiguration(bool testEnvironment)
        {
            if (testEnvironment)
            {
                DefaultServiceUri = new Uri("https://test.backend.example/ws/public/movil/");
                DefaultWebSocketUri = new Uri("wss://test.backend.example/wstime");
            }
            else
            {
                DefaultServiceUri = new Uri("https://portal.backend.example/ws/public/movil/");
                DefaultWebSocketUri = new Uri("wss://portal.backend.example/wstime");
            }
            Trace = testEnvironment;
        }
    }
}
