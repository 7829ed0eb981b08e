/*
 * Lists cheat operations that can be named in server requests, covering currency grants, level and
 * experience changes and resets of timers and progress. Soft is the zero value, so an unset field
 * reads as Soft.
 */
using Data.Modules;

namespace Server.Request
{
	public enum CheatType
	{
		Soft,
		Hard,
		Rating,
		Level,
		Experience,
		Schemes,
		ResetSchemeData,
		ResetDailyQuest,
		ResetFFATimer,
		ResetCampaigns,
		FreeCampaigns,
		Chips,
		GoldChips,
		AddBooster,
		ResetExchange,
		UpgradeModule,
		UpgradeModuleParameters,
		ResetShipTrials,
		ResetClassBattles,
		ResetTech,
		ResetModules,
		ResetTutorials,
		ResetRewarded
	}
}
