/*
 * Central game configuration object. It holds compile-time constants for ship movement tuning,
 * inspector fields for economy, progression, ads, offers and free-for-all modes, and a few
 * wrappers that forward to separate assets. Three static toggles bypass the object entirely and
 * read or write PlayerPrefs. Two lookups turn a level into an XP requirement and an unlocked-slot
 * count into the next slot price.
 */
using System.Collections.Generic;
using Attributes;
using Campaign.Settings;
using Data;
using Data.FreeOffers;
using Data.Purchases;
using GalaxyExploration;
using JetBrains.Annotations;
using Leagues;
using Tutorial.Situational;
using UnityEngine;

public class Settings
    : CustomScriptableObject<Settings>
{
    /// <summary>
    /// N = (F * (M * X * B)) / (M * X). X is this value. 
    /// B is the blueprint base value. 
    /// M is mass. 
    /// F is total engine force. 
    /// N is the "real" engine force
    /// </summary>
    [Tooltip("N = (F * (M * X * B)) / (M * X). X is this value. " +
             "B is the blueprint base value. " +
             "M is mass. " +
             "F is total engine force. " +
             "N is the \"real\" engine force")]
    public const float ShipForceCapMassMultiplier = 1f;

    /// <summary>
    /// N = (F * (M * X * B)) / (M * X). X is this value. 
    /// B is the blueprint base value. 
    /// M is mass. 
    /// F is total engine force. 
    /// N is the "real" engine force
    /// </summary>
    [Tooltip("N = (F * (M * X * B)) / (M * X). X is this value. " +
             "B is the blueprint base value. " +
             "M is mass. " +
             "F is total engine force. " +
             "N is the \"real\" engine force")]
    public const float ShipTurnCapMassMultiplier = 1f;

    /// <summary>
    /// How many seconds will it take for ships to reach max velocity
    /// </summary>
    [Tooltip("How many seconds will it take for ships to reach max velocity")]
    public const float ShipCapReachSeconds = 1.0f;

    /// <summary>
    /// How many seconds to look into the future when determining turn speed
    /// </summary>
    [Tooltip("How many seconds to look into the future when determining turn speed")]
    public const float ShipTurnAheadSeekTime = 0.2f;

    /// <summary>
    /// These are constants, so their values are compiled into every caller; changing them needs a
    /// rebuild and cannot be done from the inspector.
    /// </summary>
    public const float ShipSideThrustMultiplier = 0.5f;
    public const float ShipBackThrustMultiplier = 0.8f;

    public const float ShipImminentDestructionBaseChange = 0f;

    public const float ShipImminentDestructionMultiplier = 3f;

    public const float ShipTurnCapMassDivider = 50;

    /// <summary>
    /// UsedImplicitly only stops JetBrains tooling from flagging the constant as unused.
    /// </summary>
    [UsedImplicitly]
    public const string AppStoreAppId = "YOUR_APP_STORE_ID";

    public string googlePlayRateURL = "https://play.google.com/store/apps/details?id=YOUR_PACKAGE_NAME";
    public string appStoreRateURL = "https://itunes.apple.com/us/app/spaceship-battles/idYOUR_APP_STORE_ID";
    public string[] victoryTexts = {"Awesome!", "Sweet!", "Yeah!", "Cool", "Epic!", "Great!"};
    public string[] defeatTexts = {"Darn it!", "Meh", "Bummer", "This sucks"};
    
    public int ffaLevelRequirement = 5;

    /// <summary>
    /// Entry i holds the XP for level i+2; level 1 needs none, as GetXPRequirementForLevel shows.
    /// </summary>
    public List<long> xpLimits = new List<long>();

    /// <summary>
    /// With nine XP entries, levels run from 1 to 10.
    /// </summary>
    public int MaxLevel {
        get { return xpLimits.Count + 1; }
    }

    public List<LimitationData> RankedLevelLimits = new List<LimitationData>();

    public int activeSeason;

    /// <summary>
    /// Prices apply only to slots beyond freeSlots, indexed from the first paid slot.
    /// </summary>
    public List<int> slotPrices = new List<int>();
    public int freeSlots;
    public int checkLine, lossLine, masterLine;
    /// <summary>
    /// Auto-properties are not serialized by Unity, so this value exists only when code assigns it.
    /// </summary>
    public List<Campaign.Settings.CampaignSettings> Campaigns { get; set; }

    /// <summary>
    /// Stored per device in PlayerPrefs rather than in the asset. A missing key reads as on, and
    /// any positive stored integer counts as true.
    /// </summary>
    public static bool SoundEnabled {
        get { return PlayerPrefs.GetInt("SoundEnabled", 1) > 0; }
        set { PlayerPrefs.SetInt("SoundEnabled", value ? 1 : 0); }
    }

    public static bool IsHealthGridVisible {
        get { return PlayerPrefs.GetInt("IsHealthGridVisible", 1) > 0; }
        set { PlayerPrefs.SetInt("IsHealthGridVisible", value ? 1 : 0); }
    }

    /// <summary>
    /// Unlike the other two toggles, this one defaults to off when the key is missing.
    /// </summary>
    public static bool RecordingEnabled {
        get { return PlayerPrefs.GetInt("RecordingEnabled", 0) > 0; }
        set { PlayerPrefs.SetInt("RecordingEnabled", value ? 1 : 0); }
    }
    
    [SerializeField] public int RatingLossMaxLevelDiff;

    public int durabilityLossOnWin;
    public int durabilityLossOnLoss;

    public LootRewardData LootRewardData;

    public float ffaPriceMultiplier;

    public Dictionary<string, float> iap_prices = new Dictionary<string, float>();

    public Dictionary<string, int> iap_bonuses = new Dictionary<string, int>();

    public int RateGamePlayerLevelStage1 = 3;
    public int RateGamePlayerLevelStage2 = 5;
    public int RateGamePerPlayerLevelAfterStage2 = 2;
    public long ffaTimer;
    public float ffaRandomAttackBoost;
    public float ffaEnemyExpMulti;
    public float ffaFriendExpMulti;
    public float ffaEnemyHardMulti;
    public float ffaFriendHardMulti;
    public float ffaFlagDmgBonus;
    public float ffaFlagHPBonus;

    /// <summary>
    /// Like Campaigns, this is a property that Unity does not serialize and that code must fill.
    /// </summary>
    public List<SaleSettings> Sales { get; set; }

    public Sprite[] leagueIcons;
    public string[]  leagueLogos;
    public int       countToRecycle;
    public float     recycleRefundChance;
    
    public string applicationVersionHACK;
    public string bundleVersionCode;
    public string buildNumber;
    
    public string bundleIdHACK;

    public float suddenStartTimer;
    public float suddenDpsIncrease;

    public List<RewardedVideoSettings> RewardedVideoSettingsList = new List<RewardedVideoSettings>();
    public int                         ClaimHardPerFriend        = 1;
    public int                         ClaimInterval             = 3600;
    public int                         ClaimAvailableLevel       = 3;

    public int FreeBundleCooldown     = 60 * 60;
    public int FreeBundleSoftReward   = 10000;
    public int FreeBundleHardReward   = 10;

    public ConversionFilters RateGameConversionFilters;
    public ConversionFilters ShipsHardSell = new ConversionFilters();

    public int TimeScaleButtonMinLevel;
    
    public bool              VisibleButtonNews;
    public ConversionFilters ButtonNewsConversionFilters;
    
    public int InterstitialsMinHeroLevel;
    public int InterstitialsWinCount;
    
    public int RewardedVideoMinHeroLevel;
    
    public int OfferWallMinHeroLevel;
    
    public int BlackMarketUnlockLevel;

    public List<DailyQuests.DailyQuestSettings> DailyQuests;

    public Data.SpecialOffer.SpecialOffersSettings SpecialOffers;

    public GraphicsSwitchSettings GraphicsSwitchSettings;

    public List<Data.ShipTrial.ShipTrialSettings> ShipTrials;
    
    public TutorialSettings TutorialSettings = new TutorialSettings();
    
    public bool FfaAdvertisement;
    
    public int RepairForAdLevel;
    public int RepairForAdLimit;
    public int RepairForAdCooldown;
    
    public int RerollForAdLimit;
    public int RerollForAdCooldown; 
    
    public int RequiredPlayerLevelToUpgradeModules;
    public int RequiredPlayerLevelToShowModuleUpgrades;
    public int ShipBuildsMinLevel = 7;

    [Space]
    public LeagueConfig LeagueConfig;

    /// <summary>
    /// The wrappers below forward to the referenced asset's Value, so an unassigned asset reference
    /// throws on first access.
    /// </summary>
    [SerializeField] private GalaxyExplorationAsset _galaxyExploration;
    public GalaxyExplorationSettings GalaxyExploration {
        get { return _galaxyExploration.Value; }
        set { _galaxyExploration.Value = value; }
    }

    [SerializeField] private VisualSettingsAsset _visualSettings;
    /// <summary>
    /// Read-only here, unlike the other asset wrappers, which also expose a setter.
    /// </summary>
    public VisualSettings VisualSettings {
        get { return _visualSettings.Value; }
    }


    [ArrayItemName(nameof(PurchaseSettings.BundleId))]
    public List<PurchaseSettings> Purchases;

    public FreeOffersSettings FreeOffers;

    public List<OffsetSettings> Offsets;

    public List<PlacementSettings> Placements;

    public Data.Matchmaking.MatchmakingSettings MasterLeague;
    
    public WarpSettings               Warp;
    public Data.Boosters.BoostersSettings Boosters;

    public string ShipBuildsTutorialLink;
    public string AffectedAreasTutorialLink;
    
    [SerializeField] public int WinStreakCount = 10;

    [SerializeField] public bool ShowRestorePurchasesButton;

    [SerializeField] public SpecialCategorySettings SpecialCategorySettings;
    
    [Space]
    [SerializeField] private Data.Matchmaking.ClassBattlesAsset _classBattles;
    public Data.Matchmaking.ClassBattlesSettings ClassBattles {
        get { return _classBattles.Value; }
        set { _classBattles.Value = value; }
    }

    [SerializeField] private ExchangeSettingsAsset _exchangeSettings;
    public ExchangeSettings ExchangeSettings {
        get { return _exchangeSettings.Value; }
        set { _exchangeSettings.Value = value; }
    }

    /// <summary>
    /// Levels 1 and below return 0, and levels past the list return the last entry. For example,
    /// with limits [100,250,500], level 3 gives 250 and level 7 gives 500. An empty list throws for
    /// any level of 2 or more.
    /// </summary>
    public long GetXPRequirementForLevel(int lvl) {
        var index = lvl - 2;
        if (index < 0)
            return 0L;
        if (index <= xpLimits.Count - 1)
            return xpLimits[index];
        return xpLimits[xpLimits.Count - 1];
    }
    
    /// <summary>
    /// With freeSlots 2 and prices [100,200], two unlocked slots give 100, three give 200, and four
    /// give -1, meaning there is no further price. A count below freeSlots makes the index
    /// negative, and the list access throws.
    /// </summary>
    internal int GetNextSlotCost(int slotsUnlocked) {
        var index = slotsUnlocked - freeSlots;
        if (index > slotPrices.Count - 1) {
            return -1;
        }
        return slotPrices[index];
    }
}
