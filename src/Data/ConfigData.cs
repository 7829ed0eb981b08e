/*
 * Holds the parsed form of the main game config JSON as one flat object. Its members map to JSON
 * keys either by explicit JsonProperty names, some of them short codes such as rgcf, or by member
 * name where no attribute is given. ConfigLoader deserializes it and copies many of its values
 * into the Settings singleton. It also pushes the blueprint and module entries onto the objects
 * held by BlueprintDatabase and ModuleDatabase. Members with initializers are non-null as soon as
 * the object is constructed; the others stay at their default until the JSON fills them.
 */
using System.Collections.Generic;
using Data.Boosters;
using Data.FreeOffers;
using Data.Matchmaking;
using Data.Purchases;
using Data.ShipTrial;
using Data.SpecialOffer;
using DailyQuests;
using GalaxyExploration;
using Leagues;
using Newtonsoft.Json;
using Tutorial.Situational;

namespace Data 
{
	/// <summary>
	/// Holds no logic: nothing here range-checks values, so whatever the JSON gives, including zero
	/// or negative levels, counts and cooldowns, reaches these fields as is.
	/// </summary>
	public class ConfigData 
	{
		[JsonProperty("requiredPlayerLevelToUpgradeModules")]
		public int RequiredPlayerLevelToUpgradeModules;

		[JsonProperty("requiredPlayerLevelToShowModuleUpgrades")]
		public int RequiredPlayerLevelToShowModuleUpgrades;

		/// <summary>
		/// Keyed by module prefab asset name. ConfigLoader looks each key up in ModuleDatabase and
		/// skips keys with no matching prefab after a logged warning, so a misspelled key leaves
		/// that prefab's values unchanged.
		/// </summary>
		public Dictionary<string, ModuleSettings> modules;

		/// <summary>
		/// Only the dictionary values are read: ConfigLoader finds each blueprint by the entry's
		/// own name field, so the dictionary keys never affect the lookup.
		/// </summary>
		public Dictionary<string, ShipGridData> blueprints;
		//rankOld
		public int checkLine;
		public int lossLine;
		public int masterLine;

		[JsonProperty("ratingLossMaxLevelDiff")]
		public int RatingLossMaxLevelDiff;

		public int activeSeason;
      
		/// <summary>
		/// Ends up in Settings.xpLimits rather than under its own name.
		/// </summary>
		public List<long> levelLimits;
      
		[JsonProperty("rankedLevelLimits")]
		public List<LimitationData> RankedLevelLimits;

		//ship slot settings
		public int freeSlots;
		public List<int> slotPrices;

		//module durability
		public int durabilityLossOnWin;
		public int durabilityLossOnLoss;

		public LootRewardData lootData;

		//FFA

		public float ffaPriceMultiplier;
		public long ffaTimer;
		public float ffaRandomAttackBoost;
		public float ffaEnemyExpMulti;
		public float ffaFriendExpMulti;
		public float ffaEnemyHardMulti;
		public float ffaFriendHardMulti;
		public float ffaFlagDmgBonus;
		public float ffaFlagHPBonus;
		public int ffaLevelRequirement;

        //Hard sell
		public int countToRecycle;
		public float recycleRefundChance;
		//Sudden start settings
		public float suddenStartTimer;
		public float suddenDpsIncrease;

		//Rate game
		public int rateGamePlayerLevelStage1;
		public int rateGamePlayerLevelStage2;
		public int rateGamePerPlayerLevelAfterStage2;
		/// <summary>
		/// Read from the short JSON key rgcf and handed to Settings.RateGameConversionFilters.
		/// Unlike the shipsHardSell filters, this property has no initializer, so it stays null if
		/// nothing sets it.
		/// </summary>
		[JsonProperty("rgcf")]
		public ConversionFilters rateGameConversionFilters { get; set; }

		//NavigationButton / NavigationAllyButton button Time scale, Buttons NEWS
		public int TimeScaleButtonMinLevel;
		public bool VisibleButtonNews;
		/// <summary>
		/// Same ConversionFilters type under the short key newscf, also with no initializer.
		/// </summary>
		[JsonProperty("newscf")] 
		public ConversionFilters ButtonNewsConversionFilters { get; set; }

		//ICB Interstitials
		public int interstitialsMinHeroLevel;
		public int interstitialsWinCount;

		//ICB Rewarded Video
		public int rewardedVideoMinHeroLevel;
		[JsonProperty("rewardedVideoSettingsList")]
		public List<RewardedVideoSettings> RewardedVideoSettingsList { get; set; }

		//ICB FFA Advertisement
		[JsonProperty("ffaAdvertisement")] 
		public bool FfaAdvertisement { get; set; }

		//ICB Repair via Rewarded Video
		[JsonProperty("repairForAdLevel")]
		public int RepairForAdLevel { get; set; }
		[JsonProperty("repairForAdLimit")]
		public int RepairForAdLimit { get; set; }
		[JsonProperty("repairForAdCooldown")]
		public int RepairForAdCooldown { get; set; }

		//Claim Daily Reward
		[JsonProperty("claimHardPerFriend")] 
		public int ClaimHardPerFriend { get; set; }
		[JsonProperty("claimInterval")] 
		public int ClaimInterval { get; set; }
		[JsonProperty("claimAvailableLevel")] 
		public int ClaimAvailableLevel { get; set; }

		//Ships trial
		[JsonProperty("shipTrialSettings")]
		public List<ShipTrialSettings> ShipTrials = new List<ShipTrialSettings>();

		//Buttons
		public int offerWallMinHeroLevel;
      
		[JsonProperty("blackMarketUnlockLevel")]
		public int BlackMarketUnlockLevel;

		[JsonProperty("offsets")]
		public List<OffsetSettings> Offsets;

		//Warehouse slot extension
		[JsonProperty("rerollForAdLimit")]
		public int RerollForAdLimit { get; set; }
		/// <summary>
		/// Both reroll values come from JSON; ConfigLoader copies them into Settings next to the
		/// repair-for-ad values.
		/// </summary>
		[JsonProperty("rerollForAdCooldown")]
		public int RerollForAdCooldown { get; set; }

		//Daily quests
		[JsonProperty("dailyQuests")]
		public List<DailyQuestSettings> DailyQuests = new List<DailyQuestSettings>();

		//Navigation Captain's Bundle) ->  "Free Bundle" button
		[JsonProperty("freeBundleCooldown")]
		public int FreeBundleCooldown { get; set; }
		[JsonProperty("freeBundleSoftReward")]
		public int FreeBundleSoftReward { get; set; }
		[JsonProperty("freeBundleHardReward")]
		public int FreeBundleHardReward { get; set; }

		//Purchases
		[JsonProperty("purchases")]
		public List<PurchaseSettings> Purchases = new List<PurchaseSettings>();
		/// <summary>
		/// Constructed empty together with the object, so FreeOffers is non-null before
		/// deserialization runs.
		/// </summary>
		[JsonProperty("freeOffers")]
		public FreeOffersSettings FreeOffers = new FreeOffersSettings();
		/// <summary>
		/// String-keyed price map. It is readonly, so the instance created here is the one
		/// ConfigLoader assigns to Settings.iap_prices.
		/// </summary>
		[JsonProperty("iap_prices")]
		public readonly Dictionary<string, float> IapPrices = new Dictionary<string, float>();
		/// <summary>
		/// Starts with six preset string keys. ConfigLoader passes this same instance to
		/// Settings.iap_bonuses, so whatever entries it holds after deserialization are what
		/// Settings sees.
		/// </summary>
		[JsonProperty("iap_bonuses")]
		public readonly Dictionary<string, int> IapBonuses = new Dictionary<string, int>()
		{
			{ "com.talrinix.game.free.spaceshipbattles.usd1", 0 },
			{ "com.talrinix.game.free.spaceshipbattles.usd4", 0 },
			{ "com.talrinix.game.free.spaceshipbattles.usd10", 75 },//75
			{ "com.talrinix.game.free.spaceshipbattles.usd25", 100 },//100
			{ "com.talrinix.game.free.spaceshipbattles.usd50", 100 },//100
			{ "com.talrinix.game.free.spaceshipbattles.usd75", 135 } //135
		};
		/// <summary>
		/// A set, so a product id listed twice is kept once.
		/// </summary>
		[JsonProperty("nonConsumableIaps")]
		public readonly HashSet<string> NonConsumableIaps = new HashSet<string>();

		//Navigation SpecialNavigationButton Count Info the "Special" button 
		[JsonProperty("shipBuildsMinLevel")]
		public int ShipBuildsMinLevel { get; set; }
		[JsonProperty("shipBuildsTutorialLink")]
		public string ShipBuildsTutorialLink { get; set; }

		//Menu AFFECTED AREAS button settings
		[JsonProperty("affectedAreasTutorialLink")]
		public string AffectedAreasTutorialLink { get; set; }

        //Win streak advertisement
        [JsonProperty("winStreakCount")]
        public int WinStreakCount { get; set; }

        //Booster
		[JsonProperty("boosters")]
		public BoostersSettings Boosters { get; set; }

		//Restore Purchases button
		[JsonProperty("showRestorePurchasesButton")]
		public bool ShowRestorePurchasesButton { get; set; }

		//Class battle
		[JsonProperty("classBattles")]
		public ClassBattlesSettings ClassBattles { get; set; }

		//Exchange
		[JsonProperty("exchange")]
		public ExchangeSettings ExchangeSettings { get; set; }

		//Warp Mode
		[JsonProperty("warp")]
		public WarpSettings Warp = new WarpSettings();

		//Hard-sell
		[JsonProperty("shipsHardSell")]
		public ConversionFilters ShipsHardSellConversionFilters = new ConversionFilters();
		
		//Special offer
		[JsonProperty("specialOffersSettings")]
		public SpecialOffersSettings SpecialOffersSettings = new SpecialOffersSettings();

		//Banners placements
		[JsonProperty("placements")]
		public List<PlacementSettings> Placements;

		//Shipyards switch
		[JsonProperty("graphicsSwitchSettings")]
		public GraphicsSwitchSettings GraphicsSwitchSettings = new GraphicsSwitchSettings();

        //Leagues
        [JsonProperty("leagueConfig")]
        public LeagueConfig LeagueConfig { get; set; } = new LeagueConfig();

		//Galaxy
		[JsonProperty("galaxyExploration")]
		public GalaxyExplorationSettings GalaxyExploration { get; set; } = new GalaxyExplorationSettings();

		//Master league
		[JsonProperty("masterLeague")]
		public MatchmakingSettings MasterLeague;

		//Special Category
		[JsonProperty("specialCategory")]
		public SpecialCategorySettings SpecialCategory { get; set; }

		//Tutorial
		[JsonProperty("tutorialSettings")]
		public TutorialSettings TutorialSettings { get; set; }
	}
}
