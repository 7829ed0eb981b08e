// Host (the engine's part): starts the game as the engine would, with the server stand-in, and drives the frame loop.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BestHTTP;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public class HostOptions
    {
        /// <summary>Where PlayerPrefs, achievements and the server's state are kept.</summary>
        public string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "spaceship-game");

        /// <summary>The server stand-in's port; 0 picks a free one. The code's own local server is port 8888.</summary>
        public int Port = 8888;

        public string ResourcesFolder = FindResources();

        private static string FindResources()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "src", "Resources");
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "src", "Resources");
        }
    }

    /// <summary>
    /// The engine's start: sets up the platform services, registers the scenes and the
    /// ProjectContext prefab, loads the boot scene, then steps frames.
    /// </summary>
    public class GameHost
    {
        public const float FrameSeconds = 1f / 30f;

        public HostOptions Options { get; }
        public GameServer.GameServer Server { get; private set; }

        private GameHost(HostOptions options)
        {
            Options = options;
        }

        public static GameHost Start(HostOptions options)
        {
            var host = new GameHost(options);
            Directory.CreateDirectory(options.DataFolder);
            Application.persistentDataPath = options.DataFolder;
            PlayerPrefs.Reload();
            Resources.Roots.Clear();
            Resources.Roots.Add(options.ResourcesFolder);
            host.StartServer();
            // The system's part of opening the app through a link: the Facebook SDK reports it as the app link.
            var link = Environment.GetEnvironmentVariable("GAME_APP_LINK");
            if (!string.IsNullOrEmpty(link))
            {
                Facebook.Unity.FB.StandInAppLinkUrl = link;
            }
            Assets.Register();
            Scenes.Register();
            SceneManager.LoadScene(SceneName.LoadShipyard.ToString());
            return host;
        }

        private void StartServer()
        {
            var port = Options.Port == 0 ? FreePort() : Options.Port;
            if (!IsListening(port))
            {
                Server = GameServer.GameServer.Start(port, Options.DataFolder, Options.ResourcesFolder);
            }
            // The one setting that points all of the client's traffic, whichever address the code
            // names, at the server on this machine.
            var serverBase = new Uri($"http://127.0.0.1:{port}");
            HTTPManager.UriRewriter = uri => new Uri(serverBase, uri.AbsolutePath.TrimStart('/') + uri.Query);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool IsListening(int port)
        {
            try
            {
                using var client = new TcpClient();
                return client.ConnectAsync(IPAddress.Loopback, port).Wait(200) && client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Step(int frames = 1)
        {
            for (var i = 0; i < frames && !EngineLoop.QuitRequested; i++)
            {
                EngineLoop.Step(FrameSeconds);
            }
        }

        /// <summary>
        /// Steps frames until the condition holds or the real seconds run out. Each frame takes a
        /// millisecond of real time, so answers from the server can arrive meanwhile.
        /// </summary>
        public bool StepUntil(Func<bool> condition, float seconds = 20f)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline || EngineLoop.QuitRequested)
                {
                    return false;
                }
                EngineLoop.Step(FrameSeconds);
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }

        public void Stop()
        {
            PlayerPrefs.Save();
            Server?.Stop();
        }
    }
}
