/*
 * Schedules a single reminder for when the player's FFA timer runs out. This happens only if the
 * player meets the configured level, the timer is over 30 seconds, and the ready time falls in a
 * midday or evening local-time window.
 */
using System;
using System.Collections.Generic;
using Data;
using UnityEngine;
using Zenject;

namespace Utils.PushNotification
{
    public sealed class FFANotification : PushNotificationBase
    {
        [SerializeField] private string ffaReadyText;
        [SerializeField] private string actionReadyText;

        [Inject] private readonly PlayerData _player;
        [Inject] private readonly Settings _settings;

        protected override NotificationData[] ProcessNotifications()
        {
            List<NotificationData> notifications = new List<NotificationData>();

            // A timer of 30 seconds or less yields no notification.
            if (_player.PlayerLevel >= _settings.ffaLevelRequirement && _player.FfaTimer > 30)
            {
                var timeInSeconds = (int)_player.FfaTimer;
                var notifyTime = DateTime.Now.ToLocalTime() + TimeSpan.FromSeconds(timeInSeconds);
                // Allowed windows are 12:00 to 14:59 and 17:00 to 21:59. For example, a timer
                // ending at 15:10 is dropped rather than moved.
                if (IsBetweenHours(notifyTime, 12, 15) || IsBetweenHours(notifyTime, 17, 22))
                {
                    notifications.Add(new NotificationData(id, GetLocalizedTextString(ffaReadyText),
                        actionReadyText, timeInSeconds));
                }
            }

            return notifications.ToArray();
        }

        public static bool IsBetweenHours(DateTime notifyTime, int start, int end) =>
            notifyTime.TimeOfDay.Hours >= start && notifyTime.TimeOfDay.Hours < end;

        protected override void DrawInspectorInternal()
        {
        }
    }
}
