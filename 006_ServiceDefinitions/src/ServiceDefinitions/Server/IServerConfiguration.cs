/*
 * Server endpoints: the effective service and WebSocket URIs, their defaults, settable overrides,
 * and a settable Trace flag.
 */
using System;

namespace ServiceDefinitions.Server
{
    public interface IServerConfiguration
	{
		Uri ServiceUri { get; }
		Uri WebSocketUri { get; }

		bool Trace { get; set; }
		Uri DefaultServiceUri { get; }
		Uri OverrideServiceUri { get; set; }
		Uri DefaultWebSocketUri { get; }
		Uri OverrideWebSocketUri { get; set; }
	}
}
