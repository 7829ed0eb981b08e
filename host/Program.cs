// Host (the engine's part): the console program. Usage: dotnet run --project host [-- --data DIR] [--port N] [--script FILE]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new HostOptions();
            string script = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data":
                        options.DataFolder = args[i + 1];
                        break;
                    case "--port":
                        options.Port = int.Parse(args[i + 1]);
                        break;
                    case "--script":
                        script = args[i + 1];
                        break;
                }
            }

            var host = GameHost.Start(options);
            var console = new TextConsole(host, Console.WriteLine);
            try
            {
                if (script != null)
                {
                    foreach (var line in File.ReadAllLines(script))
                    {
                        Console.WriteLine("> " + line);
                        if (!console.Run(line))
                        {
                            return 0;
                        }
                    }
                }
                RunInteractive(host, console);
            }
            finally
            {
                host.Stop();
            }
            return 0;
        }

        /// <summary>Runs frames in real time while commands are typed.</summary>
        private static void RunInteractive(GameHost host, TextConsole console)
        {
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            while (!UnityEngine.EngineLoop.QuitRequested)
            {
                if (lines.TryTake(out var line, (int)(GameHost.FrameSeconds * 1000)))
                {
                    if (!console.Run(line))
                    {
                        return;
                    }
                }
                else if (lines.IsCompleted)
                {
                    return;
                }
                host.Step();
                console.WatchPopups();
            }
        }
    }
}
