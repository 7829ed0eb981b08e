// Shared helpers of the SDK stand-ins (BestHTTP, Facebook, VK, store, ads...): callbacks on the engine's main thread from the frame loop, per-device user ids and the signed-in user's friends.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace StandIns
{
    public static class SdkLoop
    {
        private static readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        private static readonly List<(float due, Action action)> _timers = new List<(float, Action)>();
        private static readonly object _timersLock = new object();

        static SdkLoop()
        {
            UnityEngine.EngineLoop.FrameUpdate += Pump;
        }

        // Runs the action on the main thread during the next frame (callable from any thread).
        public static void Post(Action action)
        {
            _queue.Enqueue(action);
        }

        // Runs the action on the main thread once the given unscaled seconds have passed.
        public static void After(float seconds, Action action)
        {
            lock (_timersLock)
            {
                _timers.Add((UnityEngine.Time.unscaledTime + seconds, action));
            }
        }

        // Delivers everything that is due; the engine calls it each frame, tests and hosts may call it too.
        public static void Pump()
        {
            List<Action> due = null;
            lock (_timersLock)
            {
                var now = UnityEngine.Time.unscaledTime;
                for (var i = 0; i < _timers.Count; i++)
                {
                    if (_timers[i].due <= now)
                    {
                        (due ??= new List<Action>()).Add(_timers[i].action);
                        _timers.RemoveAt(i--);
                    }
                }
            }
            var count = _queue.Count;
            while (count-- > 0 && _queue.TryDequeue(out var action))
            {
                Run(action);
            }
            if (due != null)
            {
                foreach (var action in due)
                {
                    Run(action);
                }
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }

    public static class StandInIds
    {
        // Stand-in setting: the social ids (Facebook or VK) of the signed-in user's friends, which both networks
        // report; GAME_SOCIAL_FRIEND_IDS (comma-separated) for a run, or a test, sets it (none by default).
        public static List<string> FriendIds { get; set; } = DefaultFriendIds;

        public static List<string> DefaultFriendIds =>
            new List<string>((Environment.GetEnvironmentVariable("GAME_SOCIAL_FRIEND_IDS") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

        // A user id made once per device by the stand-in and kept in PlayerPrefs, so a returning player signs in as the same user.
        public static string Persistent(string key, Func<Random, string> make)
        {
            var id = UnityEngine.PlayerPrefs.GetString(key, string.Empty);
            if (string.IsNullOrEmpty(id))
            {
                id = make(new Random());
                UnityEngine.PlayerPrefs.SetString(key, id);
                UnityEngine.PlayerPrefs.Save();
            }
            return id;
        }
    }
}
