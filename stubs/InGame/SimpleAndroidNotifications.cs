// Stand-in for the Simple Android Notifications plug-in (NotificationManager, NotificationParams): scheduled notifications are kept in a list, none is shown.
using System;
using System.Collections.Generic;
using SimpleAndroidNotifications.Data;
using SimpleAndroidNotifications.Enums;
using UnityEngine;

namespace SimpleAndroidNotifications.Data
{
    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Title;
        public string Message;
        public string Ticker;
        public bool Sound = true;
        public bool Vibrate = true;
        public bool Light = true;
        public bool Multiline;
        public bool Repeat;
        public NotificationExecuteMode ExecuteMode;
        public NotificationIcon SmallIcon;
        public Color SmallIconColor;
        public string LargeIcon;
    }
}

namespace SimpleAndroidNotifications
{
    public static class NotificationManager
    {
        private static readonly List<(NotificationParams notification, DateTime due)> _scheduled = new List<(NotificationParams, DateTime)>();

        public static IReadOnlyList<(NotificationParams notification, DateTime due)> Scheduled => _scheduled;

        /// <summary>
        /// Nothing reaches Android here: the notification is only logged and stored with its due
        /// time, replacing any stored entry with the same Id, while the plug-in schedules a real
        /// system notification.
        /// </summary>
        public static int SendCustom(NotificationParams notificationParams)
        {
            Cancel(notificationParams.Id);
            _scheduled.Add((notificationParams, DateTime.Now + notificationParams.Delay));
            Debug.Log($"[Notifications stand-in] #{notificationParams.Id} in {notificationParams.Delay}: {notificationParams.Title} - {notificationParams.Message}");
            return notificationParams.Id;
        }

        public static void Cancel(int id)
        {
            _scheduled.RemoveAll(s => s.notification.Id == id);
        }

        public static void CancelAll()
        {
            _scheduled.Clear();
        }
    }
}
