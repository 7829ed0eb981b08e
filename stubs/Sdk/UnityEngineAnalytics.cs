// Stand-in for the engine's analytics service (UnityEngine.Analytics.Analytics.CustomEvent): events are logged and kept.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        AnalyticsDisabled,
        InvalidData
    }

    public static class Analytics
    {
        private static readonly List<string> _loggedEvents = new List<string>();

        public static bool enabled { get; set; } = true;

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (!enabled)
            {
                return AnalyticsResult.AnalyticsDisabled;
            }
            if (string.IsNullOrEmpty(customEventName))
            {
                return AnalyticsResult.InvalidData;
            }
            _loggedEvents.Add(customEventName);
            var details = eventData == null ? string.Empty : string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
            Debug.Log($"[Analytics stand-in] {customEventName} {details}");
            return AnalyticsResult.Ok;
        }
    }
}
