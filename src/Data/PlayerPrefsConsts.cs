/*
 * PlayerPrefs key names shared as constants.
 */
namespace Data
{
	public class PlayerPrefsConsts
	{
		public const string IsPremiumPrefsKey = "IsPremium";
		public const string LastReachedLevelOnSetAsidePrefsKey = "LastReachedLevelOnSetAside";
	}
}
