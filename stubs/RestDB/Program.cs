// The RestDB stand-in's program: serves until it is stopped (Ctrl+C).
//   dotnet run --project stubs/RestDB [port] [apikey]      (defaults: 5443, the key of the game's data)
using System;
using System.IO;
using System.Threading.Tasks;

namespace RestDB
{
    public static class Program
    {
        public const int DefaultPort = 5443;
        public const string DefaultKey = "stand-in-key";

        public static async Task<int> Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            string key = args.Length > 1 ? args[1] : DefaultKey;
            string dir = AppContext.BaseDirectory;
            await using var server = new RestDBServer(port, key, Path.Combine(dir, "localhost.pem"), Path.Combine(dir, "localhost.key"), Console.Out);
            await server.StartAsync();
            Console.Out.WriteLine("[RestDB] listening on https://localhost:" + server.Port + "/rest/");
            await server.WaitForShutdownAsync();
            return 0;
        }
    }
}
