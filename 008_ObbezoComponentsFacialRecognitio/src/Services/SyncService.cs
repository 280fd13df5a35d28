/*
 * Sends a punch operation for a user to the configured WebSocket server and waits up to three
 * seconds for a text message echoing it back. The user id travels in the connection query and the
 * user code and operation in one text message. Every failure, including invalid arguments,
 * timeouts and connection errors, is swallowed.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SolviTro.Core.Extensions;
using SolviTro.Core.Infraestructure.PicoIoC;
using ServiceDefinitions.Server;

namespace Obbezo.Components.FacialRecognition.Services
{
    internal class SyncService
    {
        private readonly IServerConfiguration ServerConfig;

        /// <summary>
        /// IServerConfiguration must already be registered with DependencyProvider when this object
        /// is constructed.
        /// </summary>
        public SyncService()
        {
            ServerConfig = DependencyProvider.Current.Resolve<IServerConfiguration>();
        }

        public async Task NotifyAction(string userId, string userCode, PunchOperation operation)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                return;

            try
            {
                // These throws land in the empty catch below, so the caller never sees them.
                if (userId.IsNullOrWhitespace())
                    throw new ArgumentNullException(nameof(userId));

                if (userCode.IsNullOrWhitespace())
                    throw new ArgumentNullException(nameof(userCode));

                // Drops the first character, then trims dots and commas from both ends: "A12."
                // becomes "12" before ParseAsBase36.
                var numericUserCode = userCode.Substring(1).Trim(new []{'.', ','}).ParseAsBase36();
                using var exitSource = new CancellationTokenSource();

                using (var ws = new ClientWebSocket())
                {
                    var uriBuilder = new UriBuilder(ServerConfig.WebSocketUri);
                    // Assigning Query replaces any query already present in the configured URI.
                    uriBuilder.Query = "X-Bearer=" + Encoding.ASCII.GetBytes(userId.ToUpperInvariant()).ToBase64();

                    await ws.ConnectAsync(uriBuilder.Uri, exitSource.Token);
                    await Task.Delay(100);

                    var msg = $"{numericUserCode}###{(int) operation}";
                    await ws.SendAsync(new ArraySegment<byte>(msg.GetBytes()), WebSocketMessageType.Text, true, exitSource.Token);

                    // The timeout starts only here, so connecting and sending are not bounded by
                    // it.
                    exitSource.CancelAfter(TimeSpan.FromSeconds(3));
                    var data = new byte[1024];

                    while (true)
                    {
                        // Messages longer than 1024 bytes arrive in pieces, and each piece is
                        // checked on its own.
                        var result = await ws.ReceiveAsync(new ArraySegment<byte>(data), exitSource.Token);

                        if (result.MessageType != WebSocketMessageType.Text)
                            continue;

                        // When the timeout passes without a match, ReceiveAsync throws and the
                        // catch ends the method.
                        if (data.GetString(0, result.Count)?.StartsWith(msg, StringComparison.InvariantCultureIgnoreCase) == true)
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
