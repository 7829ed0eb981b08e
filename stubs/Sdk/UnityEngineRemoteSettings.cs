// Stand-in for the engine's UnityEngine.RemoteSettings: keeps values set by the host or tests; a fetch completes on the next frame and raises Updated.
using System.Collections.Generic;
using System.Globalization;
using StandIns;

namespace UnityEngine
{
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private static UpdatedEventHandler _updated;

        // A subscriber starts a fetch, as the engine fetches the settings at each start; it
        // completes on the next frame.
        public static event UpdatedEventHandler Updated
        {
            add
            {
                _updated += value;
                ForceUpdate();
            }
            remove => _updated -= value;
        }

        public static void ForceUpdate()
        {
            SdkLoop.Post(() => _updated?.Invoke());
        }

        public static bool HasKey(string key) => key != null && _values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) =>
            _values.TryGetValue(key, out var value) ? System.Convert.ToInt32(value, CultureInfo.InvariantCulture) : defaultValue;

        public static bool GetBool(string key, bool defaultValue = false) =>
            _values.TryGetValue(key, out var value) ? System.Convert.ToBoolean(value, CultureInfo.InvariantCulture) : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            _values.TryGetValue(key, out var value) ? System.Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue;
    }
}
