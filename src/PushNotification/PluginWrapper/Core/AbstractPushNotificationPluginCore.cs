/*
 * Base for platform push-notification backends: Init must be implemented and report its outcome
 * through the callback. RegisterNotification by default only logs the request, and
 * UnregisterNotifications does nothing unless overridden.
 */
using System;
using UnityEngine;

namespace PushNotification.PluginWrapper.Core {
  public abstract class AbstractPushNotificationPluginCore {
    public abstract void Init(Action<bool, string> onInitCallback);

    public virtual void RegisterNotification(int id, string text, string actionName, int releaseTimeInSeconds) {
      Debug.Log(string.Format(
        "Registering local push: ID: {0} / Text: {1} / ActionName: {2} / ReleaseTime: {3}",
        id,
        text,
        actionName,
        releaseTimeInSeconds
      ));
    }

    public virtual void UnregisterNotifications() { }
  }
}
