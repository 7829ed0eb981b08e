/*
 * Social networks a player can be tied to; None means no link.
 */
namespace Server
{
	public enum SocialType
	{
		None,

		Facebook,
		Vkontakte
	}
}
