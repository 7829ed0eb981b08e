// Stand-in for the engine's UnityEngine.SceneManagement: scenes are built in code by builders that the host registers (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal Scene(int handle)
        {
            this.handle = handle;
        }

        public int handle { get; }
        public string name => SceneManager.NameOf(handle);
        public bool IsValid() => handle != 0;
        public GameObject[] GetRootGameObjects() => EngineLoop.RootGameObjects(handle);
        public override bool Equals(object other) => other is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        private static readonly List<string> _buildOrder = new List<string>();
        private static readonly Dictionary<int, string> _names = new Dictionary<int, string> { [-1] = "DontDestroyOnLoad" };
        private static int _nextHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        public static void RegisterBuilder(string sceneName, Action build)
        {
            _builders[sceneName] = build;
            if (!_buildOrder.Contains(sceneName))
            {
                _buildOrder.Add(sceneName);
            }
        }

        internal static string NameOf(int handle) => _names.TryGetValue(handle, out var name) ? name : "";

        public static Scene GetActiveScene() => new Scene(EngineLoop.CurrentSceneHandle);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>
        /// The scene is built and sceneLoaded is raised before this returns, while Unity's
        /// LoadScene finishes the load in the next frame rather than right away.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!_builders.TryGetValue(sceneName, out var build))
            {
                // Unity logs this message as an error and returns instead of throwing.
                throw new ArgumentException($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
            }
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                EngineLoop.DestroySceneObjects();
                if (old.IsValid())
                {
                    sceneUnloaded?.Invoke(old);
                }
            }
            var handle = ++_nextHandle;
            _names[handle] = sceneName;
            EngineLoop.CurrentSceneHandle = handle;
            EngineLoop.BeginDeferAwake();
            try
            {
                build();
            }
            finally
            {
                EngineLoop.EndDeferAwake();
            }
            sceneLoaded?.Invoke(GetActiveScene(), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var operation = new AsyncOperation();
            void Load()
            {
                EngineLoop.FrameEnd -= Load;
                LoadScene(sceneName, mode);
                operation.Complete();
                EngineLoop.ResumeWaitingOn(operation);
            }
            EngineLoop.FrameEnd += Load;
            return operation;
        }
    }
}
