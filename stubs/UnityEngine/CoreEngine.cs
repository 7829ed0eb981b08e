// Stand-in for the engine's player loop: object registry, lifecycle messages, coroutines, invokes, destruction and Time (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> _gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        private static readonly List<(Object target, float time)> _pendingDestroy = new List<(Object, float)>();
        private static readonly List<MonoBehaviour> _pendingAwake = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        private static int _deferDepth;
        private static int _prefabDepth;
        private static float _fixedAccumulator;

        internal static int CurrentSceneHandle;

        public static event Action FrameUpdate;
        public static event Action PhysicsStep;
        public static event Action FrameStart;
        public static event Action FrameEnd;

        public static bool QuitRequested { get; internal set; }
        public static bool InFixedUpdate { get; private set; }

        public static void BeginDeferAwake() => _deferDepth++;

        public static void EndDeferAwake()
        {
            if (--_deferDepth > 0)
            {
                return;
            }
            _deferDepth = 0;
            while (_pendingAwake.Count > 0)
            {
                var batch = _pendingAwake.ToArray();
                _pendingAwake.Clear();
                foreach (var behaviour in batch)
                {
                    if (!behaviour._destroyed && behaviour.gameObject.activeInHierarchy)
                    {
                        Activate(behaviour);
                    }
                }
            }
        }

        public static void BeginPrefab() => _prefabDepth++;

        public static void EndPrefab() => _prefabDepth--;

        internal static void Register(GameObject go)
        {
            if (_prefabDepth > 0)
            {
                go._isPrefab = true;
                return;
            }
            _gameObjects.Add(go);
        }

        internal static IEnumerable<GameObject> AllGameObjects() => _gameObjects.Where(go => !go._destroyed).ToArray();

        public static GameObject[] RootGameObjects(int sceneHandle) =>
            _gameObjects.Where(go => !go._destroyed && go.transform.parent is null && go.scene.handle == sceneHandle).ToArray();

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var go in _gameObjects.ToArray())
            {
                if (go._destroyed || !includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (var component in go._components.ToArray())
                {
                    if (!component._destroyed && type.IsInstanceOfType(component))
                    {
                        yield return component;
                    }
                }
            }
        }

        internal static void ComponentAdded(Component component)
        {
            if (component.gameObject._isPrefab || !(component is MonoBehaviour behaviour))
            {
                return;
            }
            _behaviours.Add(behaviour);
            if (behaviour.gameObject.activeInHierarchy)
            {
                if (_deferDepth > 0)
                {
                    _pendingAwake.Add(behaviour);
                }
                else
                {
                    Activate(behaviour);
                }
            }
        }

        private static void Activate(MonoBehaviour behaviour)
        {
            if (!behaviour._awoken)
            {
                behaviour._awoken = true;
                CallMessage(behaviour, "Awake", null);
            }
            if (behaviour.enabled && !behaviour._onEnableCalled && !behaviour._destroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour._onEnableCalled = true;
                CallMessage(behaviour, "OnEnable", null);
            }
        }

        private static void Deactivate(MonoBehaviour behaviour)
        {
            if (behaviour._onEnableCalled)
            {
                behaviour._onEnableCalled = false;
                CallMessage(behaviour, "OnDisable", null);
            }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (go._isPrefab)
            {
                return;
            }
            var behaviours = new List<MonoBehaviour>();
            CollectBehaviours(go, behaviours);
            foreach (var behaviour in behaviours)
            {
                if (active)
                {
                    if (_deferDepth > 0 && !behaviour._awoken)
                    {
                        _pendingAwake.Add(behaviour);
                    }
                    else
                    {
                        Activate(behaviour);
                    }
                }
                else
                {
                    Deactivate(behaviour);
                    StopCoroutines(behaviour, null);
                }
            }
        }

        private static void CollectBehaviours(GameObject go, List<MonoBehaviour> result)
        {
            result.AddRange(go._components.OfType<MonoBehaviour>().Where(b => !b._destroyed));
            foreach (var child in go.transform._children.ToArray())
            {
                if (child.gameObject._activeSelf)
                {
                    CollectBehaviours(child.gameObject, result);
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mono) || behaviour.gameObject == null || behaviour.gameObject._isPrefab)
            {
                return;
            }
            if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
            {
                if (_deferDepth > 0 && !mono._awoken)
                {
                    _pendingAwake.Add(mono);
                }
                else
                {
                    Activate(mono);
                }
            }
            else if (!behaviour.enabled)
            {
                Deactivate(mono);
            }
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var method))
            {
                return method;
            }
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod)
                    .OrderBy(m => m.GetParameters().Length)
                    .FirstOrDefault();
                if (method != null)
                {
                    break;
                }
            }
            _methods[(type, name)] = method;
            return method;
        }

        public static object CallMessage(Object target, string name, object argument)
        {
            var method = FindMethod(target.GetType(), name);
            if (method == null)
            {
                return null;
            }
            try
            {
                var parameters = method.GetParameters();
                var result = method.Invoke(target, parameters.Length == 0 ? null : new[] { argument });
                // A routine returned by Awake is started as a coroutine here, like one from Start
                // or OnEnable, while Unity does not run Awake as a coroutine.
                if (result is IEnumerator routine && target is MonoBehaviour behaviour && behaviour.gameObject.activeInHierarchy && name != "StartCoroutine")
                {
                    if (name == "Start" || name == "Awake" || name == "OnEnable")
                    {
                        behaviour.StartCoroutine(routine);
                        return null;
                    }
                }
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void StartCoroutine(Coroutine coroutine)
        {
            _coroutines.Add(coroutine);
            Advance(coroutine);
        }

        internal static void StopCoroutines(MonoBehaviour owner, object routine)
        {
            foreach (var coroutine in _coroutines.ToArray())
            {
                if (!ReferenceEquals(coroutine.Owner, owner))
                {
                    continue;
                }
                // A method name stops any routine whose iterator type name holds that name in
                // angle brackets, whether or not it was started by name, unlike Unity, where
                // StopCoroutine with a string stops only coroutines started with that string.
                if (routine == null || ReferenceEquals(coroutine.Routine, routine) ||
                    routine is string methodName && coroutine.Routine.GetType().Name.Contains("<" + methodName + ">"))
                {
                    coroutine.IsDone = true;
                }
            }
        }

        private static void Advance(Coroutine coroutine)
        {
            coroutine.Waiting = null;
            while (!coroutine.IsDone)
            {
                if (coroutine.Stack.Count == 0)
                {
                    coroutine.IsDone = true;
                    return;
                }
                var top = coroutine.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    coroutine.IsDone = true;
                    return;
                }
                if (coroutine.IsDone)
                {
                    return;
                }
                if (!moved)
                {
                    coroutine.Stack.Pop();
                    continue;
                }
                var current = top.Current;
                switch (current)
                {
                    case null:
                        // A coroutine that first yields null during Start or Update is advanced
                        // again by the coroutine pass of that same Step, unlike Unity, which
                        // resumes it on the next frame.
                        coroutine.Waiting = null;
                        return;
                    case WaitForSeconds wait:
                        coroutine.Waiting = wait;
                        coroutine.WaitUntilTime = Time.time + wait.Seconds;
                        return;
                    case IEnumerator nested:
                        coroutine.Stack.Push(nested);
                        continue;
                    default:
                        coroutine.Waiting = current;
                        return;
                }
            }
        }

        /// <summary>
        /// Coroutines waiting on an operation go on as it completes (a loaded scene's: after its
        /// objects' Awake and OnEnable, before their Start), as the engine resumes them.
        /// </summary>
        internal static void ResumeWaitingOn(object instruction)
        {
            foreach (var coroutine in _coroutines.ToArray())
            {
                if (!coroutine.IsDone && coroutine.Waiting == instruction && !coroutine.Owner._destroyed && coroutine.Owner.gameObject.activeInHierarchy)
                {
                    Advance(coroutine);
                }
            }
        }

        private static bool Ready(Coroutine coroutine, bool endOfFrame)
        {
            switch (coroutine.Waiting)
            {
                case WaitForEndOfFrame _:
                    return endOfFrame;
                case WaitForSeconds _:
                    return !endOfFrame && Time.time >= coroutine.WaitUntilTime;
                case Coroutine other:
                    return !endOfFrame && other.IsDone;
                case AsyncOperation operation:
                    return !endOfFrame && operation.isDone;
                default:
                    // WaitForFixedUpdate and any other unlisted instruction resume in the
                    // coroutine pass after Update, unlike Unity, which resumes a
                    // WaitForFixedUpdate right after that step's FixedUpdate calls.
                    return !endOfFrame;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var coroutine in _coroutines.ToArray())
            {
                if (coroutine.Owner._destroyed || !coroutine.Owner.gameObject.activeInHierarchy)
                {
                    coroutine.IsDone = true;
                }
                if (!coroutine.IsDone && Ready(coroutine, endOfFrame))
                {
                    Advance(coroutine);
                }
            }
            _coroutines.RemoveAll(c => c.IsDone);
        }

        private class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Method;
            public float Time;
            public float Repeat;
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat) =>
            _invokes.Add(new InvokeEntry { Target = target, Method = method, Time = Time.time + delay, Repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour target, string method) =>
            _invokes.RemoveAll(i => ReferenceEquals(i.Target, target) && (method == null || i.Method == method));

        private static void RunInvokes()
        {
            foreach (var entry in _invokes.ToArray())
            {
                if (entry.Target._destroyed)
                {
                    _invokes.Remove(entry);
                    continue;
                }
                if (Time.time < entry.Time || !_invokes.Contains(entry))
                {
                    continue;
                }
                if (entry.Repeat >= 0f)
                {
                    entry.Time += Math.Max(entry.Repeat, 1e-4f);
                }
                else
                {
                    _invokes.Remove(entry);
                }
                CallMessage(entry.Target, entry.Method, null);
            }
        }

        internal static void Destroy(Object target, float delay)
        {
            if (target is null)
            {
                return;
            }
            _pendingDestroy.Add((target, Time.time + delay));
        }

        public static void DestroyNow(Object target)
        {
            if (target is null || target._destroyed)
            {
                return;
            }
            switch (target)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform transform:
                    DestroyGameObject(transform.gameObject);
                    break;
                case Component component:
                    DestroyComponent(component);
                    component.gameObject?._components.Remove(component);
                    break;
                default:
                    target._destroyed = true;
                    CallMessage(target, "OnDestroy", null);
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            foreach (var child in go.transform._children.ToArray())
            {
                DestroyGameObject(child.gameObject);
            }
            foreach (var component in go._components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    Deactivate(behaviour);
                }
            }
            foreach (var component in go._components.ToArray())
            {
                DestroyComponent(component);
            }
            go.transform._parent?._children.Remove(go.transform);
            go.transform._parent = null;
            go._destroyed = true;
            _gameObjects.Remove(go);
        }

        private static void DestroyComponent(Component component)
        {
            if (component._destroyed)
            {
                return;
            }
            if (component is MonoBehaviour behaviour)
            {
                Deactivate(behaviour);
                StopCoroutines(behaviour, null);
                CancelInvoke(behaviour, null);
                _behaviours.Remove(behaviour);
                if (behaviour._awoken)
                {
                    CallMessage(behaviour, "OnDestroy", null);
                }
            }
            component._destroyed = true;
        }

        public static void DestroySceneObjects()
        {
            foreach (var go in _gameObjects.ToArray())
            {
                if (!go._destroyed && go.transform.parent is null && !go._dontDestroy)
                {
                    DestroyNow(go);
                }
            }
        }

        /// <summary>Destroys every object, kept ones too, and drops all that is pending: a fresh start.</summary>
        public static void Reset()
        {
            foreach (var go in _gameObjects.ToArray())
            {
                if (!go._destroyed && go.transform.parent is null)
                {
                    DestroyNow(go);
                }
            }
            _gameObjects.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _pendingDestroy.Clear();
            _pendingAwake.Clear();
            _deferDepth = 0;
            _prefabDepth = 0;
            QuitRequested = false;
        }

        public static void Step(float seconds)
        {
            Time.BeginFrame(seconds);
            FrameStart?.Invoke();
            _fixedAccumulator += Time.deltaTime;
            while (_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                InFixedUpdate = true;
                Time.fixedTime += Time.fixedDeltaTime;
                PhysicsStep?.Invoke();
                Broadcast("FixedUpdate");
                InFixedUpdate = false;
            }
            // Start runs only after this frame's fixed steps, and FixedUpdate reaches started
            // behaviours only, so a behaviour added since the last Step gets no FixedUpdate this
            // frame, unlike Unity, which calls Start before the first FixedUpdate.
            foreach (var behaviour in _behaviours.ToArray())
            {
                if (!behaviour._started && behaviour._awoken && behaviour.isActiveAndEnabled)
                {
                    behaviour._started = true;
                    CallMessage(behaviour, "Start", null);
                }
            }
            Broadcast("Update");
            RunCoroutines(false);
            RunInvokes();
            FrameUpdate?.Invoke();
            Broadcast("LateUpdate");
            RunCoroutines(true);
            foreach (var entry in _pendingDestroy.ToArray())
            {
                if (entry.time <= Time.time)
                {
                    _pendingDestroy.Remove(entry);
                    DestroyNow(entry.target);
                }
            }
            FrameEnd?.Invoke();
            Time.EndFrame();
        }

        /// <summary>
        /// The application goes to the background (true) or comes back (false): every live, active
        /// behaviour gets OnApplicationPause(paused), as the engine sends it.
        /// </summary>
        public static void SetPaused(bool paused)
        {
            foreach (var behaviour in _behaviours.ToArray())
            {
                if (behaviour._awoken && behaviour.isActiveAndEnabled && FindMethod(behaviour.GetType(), "OnApplicationPause") != null)
                {
                    CallMessage(behaviour, "OnApplicationPause", paused);
                }
            }
        }

        private static void Broadcast(string message)
        {
            foreach (var behaviour in _behaviours.ToArray())
            {
                if (behaviour._started && behaviour.isActiveAndEnabled)
                {
                    var method = FindMethod(behaviour.GetType(), message);
                    if (method != null)
                    {
                        CallMessage(behaviour, message, null);
                    }
                }
            }
        }
    }

    public static class Time
    {
        private static float _deltaTime;

        private static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();

        // Scaled game time moves by the frames the host steps; unscaled time is the real clock, as
        // the engine's is, so that times derived from it agree with the server's.
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount { get; private set; }
        public static int renderedFrameCount => frameCount;

        public static float deltaTime => EngineLoop.InFixedUpdate ? fixedDeltaTime : _deltaTime;

        internal static void BeginFrame(float seconds)
        {
            var now = realtimeSinceStartup;
            unscaledDeltaTime = now - unscaledTime;
            unscaledTime = now;
            _deltaTime = Math.Min(seconds, maximumDeltaTime) * timeScale;
            time += _deltaTime;
        }

        internal static void EndFrame() => frameCount++;
    }
}
