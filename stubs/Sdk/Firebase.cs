// Stand-in for the Firebase SDK (Firebase, Firebase.Analytics): the app is always available; events are logged.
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

        public static FirebaseApp DefaultInstance => _defaultInstance ??= new FirebaseApp();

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
        /// <summary>
        /// Does nothing here, unlike the real SDK, which attaches this id to later analytics
        /// events.
        /// </summary>
        public static void SetUserId(string userId)
        {
        }

        public static void SetUserProperty(string name, string property)
        {
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            UnityEngine.Debug.Log($"[Firebase stand-in] {name} {string.Join(", ", (parameters ?? new Parameter[0]).Select(p => p.ToString()))}");
        }
    }
}
