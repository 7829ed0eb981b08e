#if (UNITY_ANDROID || DUMMY_PUSH_PLUGIN)
using System;
using SimpleAndroidNotifications;
using SimpleAndroidNotifications.Data;
using SimpleAndroidNotifications.Enums;
using UnityEngine;

namespace PushNotification.PluginWrapper.Core {
  public class AndroidPushNotificationPluginCore : AbstractPushNotificationPluginCore {
    public override void Init(Action<bool, string> onInitCallback) {
      // NOTE: callback invocation added to have similar code structure for all plugins
      onInitCallback.Invoke(true, string.Empty);
    }

    public override void RegisterNotification(int id, string text, string actionName, int releaseTimeInSeconds) {
      base.RegisterNotification(id, text, actionName, releaseTimeInSeconds);

      NotificationManager.SendCustom(new NotificationParams {
        Id = id,
        Message = text,
        Ticker = text,
        Title = actionName,
        Delay = TimeSpan.FromSeconds(releaseTimeInSeconds),
        ExecuteMode = NotificationExecuteMode.Exact,
        Vibrate = true,
        Light = true,
        Sound = true,
        LargeIcon = "app_icon",
        SmallIcon = NotificationIcon.Spaceship,
        SmallIconColor = new Color(0, 0.3f, 1f),
        Multiline = true,
        Repeat = false
      });
    }

    public override void UnregisterNotifications() {
      NotificationManager.CancelAll();
    }
  }
}
#endif
