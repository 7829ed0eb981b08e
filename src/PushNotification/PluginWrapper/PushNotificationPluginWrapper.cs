using System;
using PushNotification.PluginWrapper.Core;
using UnityEngine;
using Utils.PushNotification;

namespace PushNotification.PluginWrapper {
  public sealed class PushNotificationPluginWrapper {
    private static bool _isInitialized;
    public static PushNotificationPluginWrapper Instance { get; } = new PushNotificationPluginWrapper();

    private PushNotificationPluginWrapper() { }

    private AbstractPushNotificationPluginCore Core {
      get;
      set;
    }

    public void Init(Action<bool, String> onInitCallback) {
      if (_isInitialized) return;

      Core = GetCoreByPlatform();
      Core.Init(onInitCallback);

      _isInitialized = true;
    }

    public void RegisterNotification(NotificationData data) {
      Core.RegisterNotification(data.Id, data.Message, data.Title, data.Delay);
    }

    public void ClearNotifications() {
      Core.UnregisterNotifications();
    }

    private AbstractPushNotificationPluginCore GetCoreByPlatform() {
      #if (UNITY_ANDROID || DUMMY_PUSH_PLUGIN)
      return new AndroidPushNotificationPluginCore();
      #elif UNITY_IOS
      return new IosPushNotificationPluginCore();
      #else
      return new DummyPushNotificationPluginCore();
      #endif
    }
  }
}
