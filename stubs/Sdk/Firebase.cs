// Stand-in for the Firebase SDK (Firebase, Firebase.Analytics): the app is always available; events and user properties are logged and kept.
using System.Collections.Generic;
using System.Linq;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available
    }

    public sealed class FirebaseApp
    {
        private static FirebaseApp _defaultInstance;

        private FirebaseApp(string name)
        {
            Name = name;
        }

        public static FirebaseApp DefaultInstance => _defaultInstance ??= new FirebaseApp("__FIRAPP_DEFAULT");

        public string Name { get; }

        public static DependencyStatus CheckDependencies() => DependencyStatus.Available;
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public Parameter(string name, long value)
        {
            Name = name;
            Value = value;
        }

        public Parameter(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }

        public override string ToString() => Name + "=" + Value;
    }

    public static class FirebaseAnalytics
    {
        private static readonly List<string> _loggedEvents = new List<string>();
        private static readonly Dictionary<string, string> _userProperties = new Dictionary<string, string>();

        public static string UserId { get; private set; }

        public static void SetUserId(string userId)
        {
            UserId = userId;
        }

        public static void SetUserProperty(string name, string property)
        {
            _userProperties[name] = property;
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            _loggedEvents.Add(name);
            UnityEngine.Debug.Log($"[Firebase stand-in] {name} {string.Join(", ", (parameters ?? new Parameter[0]).Select(p => p.ToString()))}");
        }
    }
}
