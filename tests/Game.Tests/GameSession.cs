using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    /// <summary>
    /// Starts the game as the host does, in a temporary data folder with the server stand-in on a
    /// free port, and acts on it as the host's commands do. Before each start the process state
    /// that a new process would not have is dropped: engine objects, event handlers, singletons.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        public GameHost Host { get; private set; }
        public string DataFolder { get; }

        private GameSession(string dataFolder)
        {
            DataFolder = dataFolder;
        }

        public static GameSession Start(string dataFolder = null)
        {
            var session = new GameSession(dataFolder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N")));
            session.Launch();
            return session;
        }

        private void Launch()
        {
            ResetProcessState();
            Host = GameHost.Start(new HostOptions { DataFolder = DataFolder, Port = 0 });
        }

        /// <summary>
        /// A player past the first-time flow: guest login, then the game's cheat path raises the level
        /// to 3 (players from level 3 skip the flow) and sets the currency; a restart loads it.
        /// </summary>
        public static GameSession StartVeteran(int soft = 100000, int hard = 10000)
        {
            // The yard's last shown slot is static: a new process starts at slot 0.
            typeof(UI.ShipyardUI).GetField("_lastSlot", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            var game = Start();
            Assert.IsTrue(game.WaitForScene(SceneName.IntroScene));
            game.Click("GuestLogin");
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            game.Cheat(Server.Request.CheatType.Level, 2);
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.IsTrue(BehaviourSingleton<FirstTimeFlow>.Instance.IsCompleted(), "past the first-time flow");
            game.Cheat(Server.Request.CheatType.Soft, soft - Data.PlayerData.Instance.SoftCurrency);
            game.Cheat(Server.Request.CheatType.Hard, hard - Data.PlayerData.Instance.HardCurrency);
            return game;
        }

        /// <summary>The cheat panel's path: ServerManager.Cheat, then the wait for CheatCompleteEvent.</summary>
        public void Cheat(Server.Request.CheatType type, int value, string id = "") =>
            Cheat(() => BehaviourSingleton<ServerManager>.Instance.Cheat<Server.Request.GetPlayerValuesRequest>(type, id, value), "cheat " + type);

        /// <summary>Sends a cheat, then waits for the CheatCompleteEvent that tells of its success.</summary>
        public void Cheat(Action send, string name)
        {
            var done = false;
            Action<Cheats.CheatCompleteEvent> handler = e => done = e.IsSuccess;
            EventManager.Attach(handler);
            send();
            Assert.IsTrue(WaitFor(() => done), name);
            EventManager.Detach(handler);
        }

        /// <summary>Quits and starts again with the same data, as a returning player does.</summary>
        public void Restart()
        {
            Host.Stop();
            Launch();
        }

        public static string Scene => SceneManager.GetActiveScene().name;

        public bool WaitFor(Func<bool> condition, float seconds = 20f) => Host.StepUntil(condition, seconds);

        /// <summary>Waits until the scene is loaded and its doors are open.</summary>
        public bool WaitForScene(SceneName scene, float seconds = 20f) =>
            WaitFor(() => Scene == scene.ToString() && UI.Doors.Instance != null && UI.Doors.Instance.IsOpen, seconds);

        public void Click(string name)
        {
            TextConsole.Click(TextConsole.Find(name));
            Host.Step();
        }

        public void Type(string name, string text)
        {
            TextConsole.Type(TextConsole.Find(name), text);
            Host.Step();
        }

        public string Tree(string root = null) => TextConsole.Tree(root);

        public void Dispose()
        {
            Host?.Stop();
            EngineLoop.Reset();
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }

        private static void ResetProcessState()
        {
            EngineLoop.Reset();
            // A new process has no log listeners (ErrorSender of an earlier run keeps its own).
            typeof(Application).GetField(nameof(Application.logMessageReceived), BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
            foreach (var map in new[] { "HandlersMap", "SimpleHandlersMap" })
            {
                ((IDictionary)typeof(EventManager).GetField(map, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            }
            foreach (var type in typeof(EventManager).Assembly.GetTypes())
            {
                var singleton = type.BaseType;
                if (singleton != null && singleton.IsGenericType && singleton.GetGenericTypeDefinition() == typeof(Singleton<>))
                {
                    singleton.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                }
            }
        }
    }
}
