/*
 * Login methods: guest or one of two social networks; Guest is the default.
 */
using ActionCallback = System.Action<bool>;

namespace Server
{
	public enum LoginType
	{
		Guest,
		Facebook,
		Vkontakte,
	}
}
