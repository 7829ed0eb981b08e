/*
 * Icons a notification can show; Bell is the zero value, so it is used when no icon is set.
 */
namespace SimpleAndroidNotifications.Enums
{
	public enum NotificationIcon
	{
		Bell,
		Biohazard,
		Clock,
		Cloud,
		Coin,
		Crown,
		Diamond,
		Dollar,
		Event,
		Gear,
		Heart,
		Message,
		Power,
		Return,
		Save,
		Search,
		Skull,
		Star,
		Sync,
		Wrench,
		Spaceship
	}
}
