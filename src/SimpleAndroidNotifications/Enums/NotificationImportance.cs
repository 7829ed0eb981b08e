/*
 * Notification importance levels with explicit values from 0 to 5; Unspecified sits far below that
 * range.
 */
namespace SimpleAndroidNotifications.Enums
{
	public enum NotificationImportance
	{
		Unspecified = -1000,
		None = 0,
		Min = 1,
		Low = 2,
		Default = 3,
		High = 4,
		Max = 5,

	}
}
