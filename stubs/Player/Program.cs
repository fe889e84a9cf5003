// Stand-in for the Unity player: the console program (game options in, a person's commands on standard input).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TelnoFen.MagicCraft;

namespace PlayerStandIn
{
    /// <summary>
    /// dotnet run --project stubs/Player -- [player options] [game options, e.g. -gamestate UnityServer -url 127.0.0.1 -port 7777].
    /// Player options: --server host:port (the auth and deploy servers; default the game's
    /// ServerConfig, 127.0.0.1:8040), --run folder (PlayerPrefs and saved data; default run/ beside
    /// the program), --paced or --fast (default: paced when standard input is a terminal, fast when
    /// it is piped; once piped input ends the game runs on paced), --wait seconds (limit of wait).
    /// Commands come one a line (PlayerDriver.Commands); the answers go to standard output, the
    /// game's log to standard error. Ends on quit, Ctrl+C or the game's Application.Quit.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            TextWriter stdout = Console.Out;
            Console.SetOut(Console.Error);
            string run = Path.Combine(AppContext.BaseDirectory, "run");
            bool paced = !Console.IsInputRedirected;
            double wait = 30;
            var game = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                bool value = i + 1 < args.Length;
                if (args[i] == "--server" && value)
                    ServerConfig.AUTH_BASE_URL = ServerConfig.DEPLOY_BASE_URL = args[++i];
                else if (args[i] == "--run" && value)
                    run = args[++i];
                else if (args[i] == "--wait" && value && double.TryParse(args[i + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out wait))
                    i++;
                else if (args[i] == "--paced" || args[i] == "--fast")
                    paced = args[i] == "--paced";
                else if (args[i].StartsWith("--", StringComparison.Ordinal))
                {
                    Console.Error.WriteLine("Unknown player option {0}; player options: --server host:port, --run folder, --paced, --fast, --wait seconds", args[i]);
                    return 1;
                }
                else
                    game.Add(args[i]);
            }

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            bool cancelled = false;
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; cancelled = true; };

            PlayerDriver driver = PlayerDriver.Start(Path.Combine(AppContext.BaseDirectory, "Resources"), run, game.ToArray());
            driver.Paced = paced;
            driver.WaitSeconds = wait;
            stdout.WriteLine("Player ready; commands: {0}", PlayerDriver.Commands);
            reader.Start();
            while (!driver.Done && !cancelled)
            {
                string line;
                if (lines.TryTake(out line))
                {
                    string answer = driver.Execute(line);
                    if (answer.Length > 0)
                        stdout.WriteLine(answer);
                    stdout.Flush();
                    continue;
                }
                if (lines.IsCompleted)
                    driver.Paced = true;
                driver.Frame();
            }
            if (!driver.Done)
                driver.Execute("quit");
            return 0;
        }
    }
}
