/*
 * Base for components that produce local notifications and register them with the push plugin.
 * Subclasses supply the list through ProcessNotifications, and a disabled component produces none.
 * Registration drops negative delays and moves release times that fall overnight to 10:00. It also
 * skips any notification whose adjusted delay equals one already registered in the same call.
 * Titles are localized at registration, while messages are expected to be localized by the
 * subclass.
 */
using UnityEngine;
using Utils.Localization;

namespace Utils.PushNotification
{
    public abstract class PushNotificationBase : MonoBehaviour
    {
        private const string PlayerLocaleKey = "%PLAYER%";

        [SerializeField] protected int id;
        [SerializeField] protected bool IsEnabled = true;

        protected abstract NotificationData[] ProcessNotifications();
        protected abstract void DrawInspectorInternal();

        public virtual void Init() { }
        public virtual void DeInit() { }

        protected string GetLocalizedTextString(string textId)
        {
            var text = Localizer.Instance.Convert(textId);
            // Localized texts may contain a player placeholder, which is replaced by the current
            // nickname.
            if (text.Contains(PlayerLocaleKey))
            {
                text = text.Replace(PlayerLocaleKey, Data.PlayerData.Instance.Nickname);
            }
            
            return text;
        }

        private NotificationData[] GetNotifications()
        {
            return IsEnabled ? ProcessNotifications() : System.Array.Empty<NotificationData>();
        }

        public void RegisterNotifications()
        {
            // Adjusted delays seen so far. Two notifications that land on the same second, such as
            // both moved to 10:00 next morning, produce only the first.
            var releaseTimes = new System.Collections.Generic.HashSet<int>();
            var notifications = GetNotifications();
            foreach (var notification in notifications)
            {
                //disable notification if delay negative
                if (notification.Delay < 0)
                    continue;

                int adjustedDelay = MoveToMorningIfNeed(notification.Delay, System.DateTime.Now);

                if (releaseTimes.Contains(adjustedDelay))
                {
                    continue;
                }

                global::PushNotification.PluginWrapper.PushNotificationPluginWrapper.Instance.RegisterNotification(
                    new NotificationData(notification.Id, notification.Message, GetLocalizedTextString(notification.Title), adjustedDelay));

                releaseTimes.Add(adjustedDelay);
            }
        }

        /// <summary>
        /// Translate notification release if current time + delay appears at time between 22 pm and 10 am
        /// </summary>
        /// <param name="releaseTime">notification release time</param>
        /// <returns>correct release time</returns>
        public static int MoveToMorningIfNeed(int releaseTime, System.DateTime currentTime)
        {
            System.TimeSpan delay = System.TimeSpan.FromSeconds(releaseTime);
            System.DateTime result = currentTime + delay;
            if (result.TimeOfDay < System.TimeSpan.FromHours(10))
            {
                result = result.Date + System.TimeSpan.FromHours(10);
            }
            else if (result.TimeOfDay > System.TimeSpan.FromHours(22))
            {
                // 34 hours from midnight is 10:00 the next day. Now 20:00 plus 3 hours gives
                // 23:00, which moves to 10:00 tomorrow and returns 50400 seconds. Exactly 22:00 is
                // not moved.
                result = result.Date + System.TimeSpan.FromHours(34);
            }

            return (int)(result - currentTime).TotalSeconds;
        }

        public void DrawInspector()
        {
        }
    }
}
