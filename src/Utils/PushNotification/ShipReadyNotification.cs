/*
 * Notifies the player when the longest ship timer finishes. When timers load, it keeps a single
 * entry for the largest timer and stores its due time as seconds since startup. When notifications
 * are built, it subtracts the current startup time to get the remaining delay. It listens for
 * timer loads only between Init and DeInit.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using UnityEngine;

namespace Utils.PushNotification
{
    public sealed class ShipReadyNotification : PushNotificationBase
    {
        [SerializeField] private string shipReadyText;
        [SerializeField] private string actionReadyText;
        
        private readonly List<NotificationData> _notifications = new List<NotificationData>();

        protected override NotificationData[] ProcessNotifications()
        {
            return _notifications
                .Select(n =>new NotificationData(n.Id, n.Message, n.Title, (int) (n.Delay - Time.realtimeSinceStartup)))
                .ToArray();
        }

        public override void Init()
        {
            base.Init();
            EventManager.Attach<TimersLoadedEvent>(OnTimersLoadedCallback);
        }
        
        public override void DeInit()
        {
            base.DeInit();
            EventManager.Detach<TimersLoadedEvent>(OnTimersLoadedCallback);
        }

        private void OnTimersLoadedCallback(TimersLoadedEvent e)
        {
            // Clearing first means an empty timer list removes any earlier pending notification.
            _notifications.Clear();
            if (e.Timers.Count == 0)
            {
                return;
            }

            // The default pair has index 0 and value 0. If no timer is above zero, the entry uses
            // index 0 and fires at once.
            KeyValuePair<int, float> maxTime = default;
            for (var i = 0; i < e.Timers.Count; i++)
            {
                if (e.Timers[i] > maxTime.Value)
                {
                    maxTime = new KeyValuePair<int, float>(i, (float) e.Timers[i]);
                }
            }

            var text = GetLocalizedTextString(shipReadyText);
            var delay = (int) (maxTime.Value + Time.realtimeSinceStartup);
            
            // The id is offset by the longest timer's index, so different longest ships get
            // different ids.
            _notifications.Add(new NotificationData(id + maxTime.Key, text, actionReadyText, delay));
        }

        protected override void DrawInspectorInternal()
        {
        }
    }
}
