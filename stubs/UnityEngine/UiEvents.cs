// Stand-in for the engine's UnityEngine.Events (UnityEvent, UnityAction) (engine not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName = "";

        internal void Invoke(object[] args)
        {
            if (target == null || string.IsNullOrEmpty(methodName))
            {
                return;
            }
            var methods = new List<MethodInfo>();
            for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                methods.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == methodName && !m.IsGenericMethod));
            }
            // Picks the method by name each time the call runs: first one whose parameters accept
            // the arguments, otherwise one with no parameters, called without arguments. The
            // engine binds a persistent call to a method from its stored argument mode and type,
            // and does not fall back like this.
            var method = methods.FirstOrDefault(m => Matches(m, args)) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            if (method == null)
            {
                Debug.LogError($"UnityEvent: method '{methodName}' not found on {target}");
                return;
            }
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static bool Matches(MethodInfo method, object[] args)
        {
            var parameters = method.GetParameters();
            if (parameters.Length != args.Length || parameters.Length == 0)
            {
                return false;
            }
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] != null && !parameters[i].ParameterType.IsInstanceOfType(args[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<Delegate> _listeners = new List<Delegate>();

        public void AddPersistentListener(Object target, string methodName) =>
            Calls().Add(new PersistentCall { target = target, methodName = methodName });

        public int GetPersistentEventCount() => Calls().Count;

        public string GetPersistentMethodName(int index) => Calls()[index].methodName;

        public void RemoveAllListeners() => Listeners().Clear();

        private List<PersistentCall> Calls() => m_PersistentCalls ??= new List<PersistentCall>();

        private List<Delegate> Listeners() => _listeners ??= new List<Delegate>();

        protected void AddDelegate(Delegate call)
        {
            if (call != null)
            {
                Listeners().Add(call);
            }
        }

        protected void RemoveDelegate(Delegate call) => Listeners().RemoveAll(d => d.Equals(call));

        protected void InvokeAll(object[] args, Action<Delegate> runtime)
        {
            foreach (var call in Calls().ToArray())
            {
                call.Invoke(args);
            }
            foreach (var listener in Listeners().ToArray())
            {
                runtime(listener);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);

        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke() => InvokeAll(Array.Empty<object>(), d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
    }
}
