// The chat stand-in's program: each line typed on its standard input is a viewer's message to the joined channel (e.g.
// "!rain"); it serves until its input ends.
//   dotnet run --project stubs/TwitchChat [port]      (default: 6697, the port of the game's data)
using System;
using System.IO;

namespace TwitchChat
{
    public static class Program
    {
        public const int DefaultPort = 6697;

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            string dir = AppContext.BaseDirectory;
            using var server = new ChatServer(port, Path.Combine(dir, "localhost.pem"), Path.Combine(dir, "localhost.key"), Console.Out);
            Console.Out.WriteLine("[chat] listening on localhost:" + server.Port + "; each line typed is the viewer's message");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0) server.Say("viewer", line.Trim());
            }
            return 0;
        }
    }
}
