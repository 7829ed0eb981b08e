/*
 * Game service kinds; None is the zero value, so an unset field reads as None.
 */
namespace Server
{
	public enum GameServiceType
	{
		None,
		GPGS,
		GC
	}
}
