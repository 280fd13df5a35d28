// Stands in for the backend's host: the mobile service, the /wstime WebSocket, the terms pages and
// the profile pictures, on Kestrel in this process with fresh state from seed.json at each start.
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Stubs.Server
{
    public sealed class StubServer : IDisposable
    {
        private const string ServicePath = "/ws/public/movil/";
        private readonly WebApplication app;
        private readonly Backend backend;

        /// <summary>
        /// The bound base address, e.g. "http://127.0.0.1:43121".
        /// </summary>
        public string Url { get; }
        public Uri ServiceUri => new Uri(Url + ServicePath);
        public Uri WebSocketUri => new UriBuilder(Url) { Scheme = "ws", Path = "/wstime" }.Uri;
        /// <summary>
        /// Where each call's method and outcome is written, when set.
        /// </summary>
        public TextWriter Log { get => backend.Log; set => backend.Log = value; }

        private StubServer(string url)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            app = builder.Build();
            backend = new Backend(Seed.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));

            app.UseWebSockets();
            app.MapPost(ServicePath, async (HttpContext context) =>
            {
                using var reader = new StreamReader(context.Request.Body, Encoding.UTF8);
                var body = await reader.ReadToEndAsync();
                var language = context.Request.Headers.AcceptLanguage.ToString().Split(',', ';', '-')[0].Trim();
                var bearer = context.Request.Headers["X-Bearer"].FirstOrDefault();
                var reply = backend.Handle(body, string.IsNullOrWhiteSpace(bearer) ? null : bearer, language, $"{context.Request.Scheme}://{context.Request.Host}");
                context.Response.ContentType = "application/json; charset=utf-8";
                await context.Response.WriteAsync(reply);
            });
            app.Map("/wstime", WebSocketTime);
            app.MapGet("/terms/{file}", (string file) =>
            {
                var path = Path.Combine(AppContext.BaseDirectory, "terms", Path.GetFileName(file));
                return File.Exists(path) ? Results.File(path, "text/html; charset=utf-8") : Results.NotFound();
            });
            app.MapGet("/fotos/{name}", (string name) => backend.ProfilePicture(name) is byte[] data ? Results.Bytes(data, "image/jpeg") : Results.NotFound());

            app.StartAsync().GetAwaiter().GetResult();
            Url = app.Urls.First().TrimEnd('/');
        }

        public static StubServer Start(string url = "http://127.0.0.1:0") => new StubServer(url);

        /// <summary>
        /// Each text message is answered by the backend until the client closes or drops.
        /// </summary>
        private async Task WebSocketTime(HttpContext context)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            var bearer = context.Request.Query["X-Bearer"].FirstOrDefault();
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            var buffer = new byte[4096];
            var message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var received = await socket.ReceiveAsync(buffer, context.RequestAborted);
                    if (received.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        break;
                    }
                    message.Write(buffer, 0, received.Count);
                    if (!received.EndOfMessage || received.MessageType != WebSocketMessageType.Text) continue;

                    var answer = backend.Notify(bearer, Encoding.UTF8.GetString(message.ToArray()));
                    message.SetLength(0);
                    await socket.SendAsync(Encoding.UTF8.GetBytes(answer), WebSocketMessageType.Text, true, context.RequestAborted);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
                // The app drops the connection once it has its answer.
            }
        }

        /// <summary>
        /// Returns once Ctrl+C or a termination signal stops the host.
        /// </summary>
        internal void WaitForShutdown() => app.WaitForShutdown();

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }
    }
}
