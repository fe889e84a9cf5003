// Stand-in for the game's backend (deploy/auth/realm servers): the console program.
using System;
using System.Threading;
using TelnoFen.MagicCraft;

namespace BackendStandIn
{
    /// <summary>
    /// dotnet run --project stubs/Server -- [--port N] [--data folder]. The default port is the one
    /// the game's ServerConfig points at; the default data is the data folder beside the program.
    /// Runs until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = new Uri(ServerConfig.DEPLOY_URL).Port;
            string data = Backend.DefaultDataFolder;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--data")
                    data = args[i + 1];
                else
                {
                    Console.Error.WriteLine("Unknown option {0}; options: --port N, --data folder", args[i]);
                    return 1;
                }
            }
            Backend backend = Backend.Start(port, data);
            Console.WriteLine("Backend stand-in listening on {0}", backend.Url);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.Wait();
            backend.Stop();
            return 0;
        }
    }
}
