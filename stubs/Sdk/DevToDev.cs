// Stand-in for the DevToDev analytics SDK (Analytics, CustomEventParams, AccrualType, PushManager): events are logged and kept, user data is stored.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevToDev
{
    public enum AccrualType
    {
        Earned,
        Purchased
    }

    public class CustomEventParams
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void AddParam(string name, int value) => _values[name] = value;

        public void AddParam(string name, double value) => _values[name] = value;

        public void AddParam(string name, string value) => _values[name] = value;

        public override string ToString() => string.Join(", ", _values.Select(p => p.Key + "=" + p.Value));
    }

    public class UserData
    {
        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        public void SetUserData(string key, object value) => _data[key] = value;

        public void SetUserData(IDictionary<string, object> data)
        {
            foreach (var pair in data)
            {
                _data[pair.Key] = pair.Value;
            }
        }

        public void Increment(string key, int value) => Increment(key, (double) value);

        public void Increment(string key, double value)
        {
            _data.TryGetValue(key, out var old);
            _data[key] = Convert.ToDouble(old ?? 0) + value;
        }
    }

    public static class Analytics
    {
        private static readonly List<string> _loggedEvents = new List<string>();
        private static bool _logEnabled;

        public static string UserId { get; set; }
        public static UserData ActiveUser { get; } = new UserData();
        public static IReadOnlyList<string> LoggedEvents => _loggedEvents;

        public static void SetActiveLog(bool isActive) => _logEnabled = isActive;

        /// <summary>
        /// The keys are ignored and nothing starts, unlike the real SDK, which initializes its
        /// session with them.
        /// </summary>
        public static void Initialize(string appKey, string secretKey)
        {
        }

        /// <summary>
        /// Does nothing here, unlike the real SDK, which records the player's current level.
        /// </summary>
        public static void CurrentLevel(int level)
        {
        }

        public static void Tutorial(int step) => Record("tutorial", step);

        /// <summary>
        /// The resources dictionary is dropped; the real SDK reports these balances with the
        /// level-up.
        /// </summary>
        public static void LevelUp(int level, Dictionary<string, int> resources) => Record("levelUp", level);

        public static void CustomEvent(string eventName, CustomEventParams eventParams) => Record(eventName, eventParams);

        public static void RealPayment(string transactionId, float inAppPrice, string inAppName, string inAppCurrencyISOCode) =>
            Record("realPayment", $"{inAppName} {inAppPrice} {inAppCurrencyISOCode} {transactionId}");

        public static void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, Dictionary<string, int> resources) =>
            Record("inAppPurchase", $"{purchaseId} {purchaseType} x{purchaseAmount}");

        public static void CurrencyAccrual(int amount, string currencyName, AccrualType accrualType) =>
            Record("currencyAccrual", $"{amount} {currencyName} {accrualType}");

        private static void Record(string name, object details)
        {
            _loggedEvents.Add(name);
            if (_logEnabled)
            {
                UnityEngine.Debug.Log($"[DevToDev stand-in] {name} {details}");
            }
        }
    }

    public class ActionButton
    {
    }

    public class PushMessage
    {
    }

    public static class PushManager
    {
        public static Action<IDictionary<string, string>> PushReceived { get; set; }
        public static Action<PushMessage, ActionButton> PushOpened { get; set; }
        public static Action<string> PushTokenFailed { get; set; }
        public static Action<string> PushTokenReceived { get; set; }
        public static string FirebaseSenderId { get; set; }
        public static bool PushNotificationsEnabled { get; set; }
    }
}
