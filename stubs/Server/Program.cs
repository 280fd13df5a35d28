// Stands in for the MiriNex backend, which can't be had here:
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// serves the service at <url>/ws/public/movil/, the WebSocket at ws://.../wstime and the terms
// pages at <url>/terms/. Seeded users and workers: see Seed.cs.
using System;
using System.Linq;

namespace Stubs.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var index = Array.IndexOf(args, "--urls");
            var url = index >= 0 && index + 1 < args.Length ? args[index + 1]
                : args.FirstOrDefault(a => a.StartsWith("--urls="))?.Substring(7) ?? "http://127.0.0.1:5080";

            using var server = StubServer.Start(url);
            server.Log = Console.Out;
            Console.WriteLine($"Service {server.ServiceUri}, WebSocket {server.WebSocketUri}, terms {server.Url}/terms/. Ctrl+C stops.");

            server.WaitForShutdown();
        }
    }
}
