/*
 * How precisely a scheduled Android notification fires, including while the device idles.
 */
namespace SimpleAndroidNotifications.Enums
{
	public enum NotificationExecuteMode
	{
		Inexact,
		Exact,
		ExactAndAllowWhileIdle
	}
}
