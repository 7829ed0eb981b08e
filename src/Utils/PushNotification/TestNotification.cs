/*
 * Produces a single notification from inspector-set title, text and delay. It is turned off in
 * Init on non-debug builds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utils.PushNotification
{
    /// <summary>
    /// Test notification for local push tranction debug
    /// </summary>
    public class TestNotification : PushNotificationBase
    {
        [SerializeField] private string testTitle;
        [SerializeField] private string testText;
        [SerializeField] private int releaseTime;

        public int ReleaseTime
        {
            // The value is used as the delay in seconds before the notification fires.
            get => releaseTime;
            set => releaseTime = value;
        }

        public override void Init()
        {
            base.Init();
            // Because this runs in Init, the component stays active in debug builds and when Init
            // is never called.
            if (!Debug.isDebugBuild)
            {
                IsEnabled = false;
            }
        }

        protected override NotificationData[] ProcessNotifications()
        {
            var data = new List<NotificationData>
            {
                new NotificationData(id, testText, testTitle, releaseTime),
            };

            return data.ToArray();
        }

        protected override void DrawInspectorInternal()
        {
        }
    }
}
