// Stand-in for the engine's analytics service (UnityEngine.Analytics.Analytics.CustomEvent): events are logged.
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
            var details = eventData == null ? string.Empty : string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
            // Only logged here, whereas Unity sends the event to its analytics service.
            Debug.Log($"[Analytics stand-in] {customEventName} {details}");
            return AnalyticsResult.Ok;
        }
    }
}
