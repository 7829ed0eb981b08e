// Stand-in for the game server (not available here): what it keeps per player, stored as one JSON file.
using System.Collections.Generic;
using Campaign.Data;
using Data;
using Data.Boosters;
using Data.FreeOffers;
using Data.Modules;
using Data.Purchases;
using Data.ReferredItems;
using Data.ShipTrial;
using Data.SpecialOffer;
using GalaxyExploration;

namespace GameServer
{
    public class ServerState
    {
        public long NextPlayerId = 100001;
        public List<PlayerState> Players = new List<PlayerState>();
        public Dictionary<string, string> Sessions = new Dictionary<string, string>();
    }

    public class SlotState
    {
        public SlotData Data;
        public long RepairEnd;
        public int Durability;
        public bool BattleReady;
        public int WinStreak;
        public string TrialId;
        public SlotState BeforeTrial;
    }

    public class CoordinatesState
    {
        public long Id;
        public string SettingsId;
        public GalaxyCoordinatesState State;
    }

    public class OfferState
    {
        public string BundleId;
        public StarterPackState State;
        public long Start;
        public long Obtained;
        public long LastOpened;
        public bool ChestOpened;
    }

    public class TrialState
    {
        public string Id;
        public ShipTrialState State;
        public long TryEnd;
        public long BuyEnd;
        public int Slot = -1;
    }

    public class PendingBattle
    {
        public int Slot;
        public bool Class;
        public int EnemyRating;
        public string EnemyBlueprint;
        public string EnemyId;
        public int EnemySlot;
        public int Rerolls;
    }

    public class PlayerState
    {
        public string Id;
        public string DeviceId;
        public List<string> Links = new List<string>();
        public string Nickname;
        public int Level = 1;
        public long Exp;
        public int Rating;
        public int Soft;
        public int Hard;
        public int Chips;
        public int GoldChips;
        public List<string> Tech = new List<string>();
        public List<SlotState> Slots = new List<SlotState>();
        public ModulesData Modules = new ModulesData();
        public BoostersData Boosters = new BoostersData();
        public ShipSchemesData Schemes = new ShipSchemesData();
        public TutorialData Tutorials = new TutorialData();
        public List<CampaignData> Campaigns = new List<CampaignData>();

        public int GalaxySlots;
        public List<CoordinatesState> Coordinates = new List<CoordinatesState>();
        public long NextCoordinatesId = 1;
        public int Energy = -1;
        public long EnergyTime;

        public long DailyReset;
        public List<string> DailyClaimed = new List<string>();
        public bool DailyWasReset;
        public long ClassReset;
        public Dictionary<int, int[]> ClassBattles = new Dictionary<int, int[]>();
        public int ClassWinStreak;
        public long ExchangeReset;
        public Dictionary<string, int> ExchangeBought = new Dictionary<string, int>();
        public int AdCount;
        public long AdNextReset;

        public PurchasesData Purchases = new PurchasesData();
        public FreeOffersData FreeOffers = new FreeOffersData();
        public ReferredShipsData Referred = new ReferredShipsData();
        public List<OfferState> Offers = new List<OfferState>();
        public List<TrialState> Trials = new List<TrialState>();
        public HashSet<string> Receipts = new HashSet<string>();
        public HashSet<string> BoughtBundles = new HashSet<string>();
        public int PurchaseCount;
        public float MoneySpent;

        public List<string> FfaShips = new List<string>();
        public long FfaReady;
        public PendingBattle Battle;
        public List<RetentionBattleData> RetentionBattles = new List<RetentionBattleData>();

        public string Achievements = "{}";
        public string Conversion;
        public long CreationTime;
        public long LastLoginTime;
        public long TimeOfLastGainedFreeBundle;
        public long TimeOfNextRewardForFriends;
        public int RerollForAdCount;
        public long RerollForAdCooldownEnd;
    }
}
