// Stand-in for the AppsFlyer SDK (AppsFlyerSDK.AppsFlyer): events are logged and kept, nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace AppsFlyerSDK
{
    public static class AppsFlyer
    {
        public static List<(string name, Dictionary<string, string> values)> LoggedEvents { get; } =
            new List<(string, Dictionary<string, string>)>();

        public static void sendEvent(string eventName, Dictionary<string, string> eventValues)
        {
            LoggedEvents.Add((eventName, eventValues));
            Debug.Log($"[AppsFlyer stand-in] {eventName} ({eventValues.Count} values)");
        }
    }
}
