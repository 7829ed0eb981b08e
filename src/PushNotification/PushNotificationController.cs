/*
 * Drives local push notifications across the app lifecycle. When the first ConfigApplied event
 * arrives, it initializes the shared plugin wrapper and every PushNotificationBase on this object.
 * After that, pausing asks each component to register its notifications, and resuming clears every
 * scheduled notification through the wrapper.
 */
using UnityEngine;
using Utils;
using Utils.PushNotification;

namespace PushNotification {
  [DisallowMultipleComponent]
  public class PushNotificationController : MonoBehaviour {
    private PushNotificationBase[] _notifications;

    private bool _initialized;

    private void Awake() {
      EventManager.Attach<ConfigApplied>(OnConfigApplied);
    }

    private void OnDestroy() {
      DeInit();
      EventManager.Detach<ConfigApplied>(OnConfigApplied);
    }

    /// <summary>
    /// One-shot handler: detaching after Init means later ConfigApplied events do not run setup
    /// again.
    /// </summary>
    private void OnConfigApplied(ConfigApplied e) {
      Init();
      EventManager.Detach<ConfigApplied>(OnConfigApplied);
    }

    private void Init() {
      // The wrapper is a singleton that ignores repeat Init calls, so the log callback runs only
      // on the first initialization.
      PluginWrapper.PushNotificationPluginWrapper.Instance.Init(OnPluginInitCallback);
      _notifications = GetComponents<PushNotificationBase>();
      foreach (var notification in _notifications)
        notification.Init();

      // Drops notifications still scheduled on the device when setup runs, so only those
      // registered on a later pause are pending.
      ClearNotifications();

      _initialized = true;
    }

    private void DeInit() {
      // Null when the config event never arrived, so there is nothing to tear down.
      if (_notifications == null) return;
      foreach (var notification in _notifications)
        notification.DeInit();
      _notifications = null;
    }

    private void OnApplicationPause(bool isPaused) {
      // Pause events before Init are ignored because no notification components have been
      // collected yet.
      if (!_initialized) return;

      if (!isPaused) {
        ClearNotifications();
        return;
      }

      RegisterNotifications();
    }

    private void RegisterNotifications() {
      foreach (var notification in _notifications)
        notification.RegisterNotifications();
    }

    private void ClearNotifications() {
      PluginWrapper.PushNotificationPluginWrapper.Instance.ClearNotifications();
    }

    private void OnPluginInitCallback(bool success, string errorDesc) {
      Debug.Log(success
          ? "PushNotificationWrapper initialized!"
          : "PushNotificationWrapper initialization error: " + errorDesc);
    }
  }
}
