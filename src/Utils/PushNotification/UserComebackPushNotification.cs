/*
 * Builds one comeback notification per configured timer. Each uses that timer's delay and
 * localized text, with ids counting up from the base id. For example, with id 100 and three
 * timers, the ids are 100, 101 and 102.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Utils.PushNotification
{
    public class UserComebackPushNotification : PushNotificationBase
    {
        [SerializeField] private List<TimeStringActionData> _timers = new List<TimeStringActionData>();

        public IEnumerable<TimeStringActionData> Timers => _timers;

        protected override NotificationData[] ProcessNotifications()
        {
            var pushNotificationsList = new List<NotificationData>();

            // A local copy shadows the field, so incrementing it does not change the configured
            // base id.
            int id = this.id;
            foreach (var timer in _timers)
            {
                NotificationData notificationData = new NotificationData(id++,
                    GetLocalizedTextString(timer.TextStringId), timer.ActionNameStringId,
                    timer.TimeData);

                pushNotificationsList.Add(notificationData);
            }

            return pushNotificationsList.ToArray();
        }

        protected override void DrawInspectorInternal()
        {
        }
    }
}
