using System;

namespace PushNotification.PluginWrapper.Core {
  /// <summary>
  /// Used on platforms without a native core. It reports success at once and only logs
  /// registrations.
  /// </summary>
  public class DummyPushNotificationPluginCore : AbstractPushNotificationPluginCore {
    public override void Init(Action<bool, string> onInitCallback) {
      // NOTE: callback invocation added to have similar code structure for all plugins
      onInitCallback.Invoke(true, string.Empty);
    }
  }
}
