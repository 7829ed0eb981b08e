/*
 * Singleton holding the player's runtime state: currencies, level, experience, tech unlocks, ship
 * schemes, galaxy exploration and other server-fed data. Most setters raise a matching change
 * event. Those events start as no-op delegates, so they can be invoked with no subscribers. Some
 * values go straight to PlayerPrefs on write: the terms-of-use version, player id, enemy names and
 * seen galaxies. While FirstTimeFlow.Instance.fakeStatistics is on, several getters return fake
 * values, but the currency setters still write the real fields. Server time is an offset stored
 * against Unity's unscaled time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Advertisement;
using Campaign.Data;
using Data.Boosters;
using Data.FreeOffers;
using Data.Matchmaking;
using Data.Modules;
using Data.ReferredItems;
using Data.Purchases;
using Data.ShipTrial;
using Data.SpecialOffer;
using GalaxyExploration;
using Serializer;
using UnityEngine;
using Utils.Localization;
using Tracking;

namespace Data
{
	public class PlayerData : Singleton<PlayerData>
	{
		public string SessionId;
		private const string TermsOfUseAcceptedKey = "termsOfUseAcceptedVersionKey";

		public const string PlayerIdKey = "playerId";
		private const string SeenGalaxiesKey = "SeenGalaxies";

		public StarterPacksData StarterPacks;

		public List<LeaderBoardItem> Leaderboard;

		public int Rating;

		/// <summary>
		/// Read from PlayerPrefs on every get; Unity's GetInt gives 0 when the key is absent. The
		/// setter saves immediately.
		/// </summary>
		public int TermsOfUseVersion
		{
			get => PlayerPrefs.GetInt(TermsOfUseAcceptedKey);
			set
			{
				PlayerPrefs.SetInt(TermsOfUseAcceptedKey, value);
				PlayerPrefs.Save();
			}
		}

		public event Action<GalaxyExplorationDataChangedEventArgs> GalaxyExplorationDataChanged;

		/// <summary>
		/// Absolute server time at which the FFA timer ends; FfaTimer converts it to and from a
		/// remaining duration.
		/// </summary>
		private long _ffaResetTime;

		public Genders Gender;
		public long TimeOfNextRewardForFriends;
		public long TimeOfLastGainedFreeBundle;
		
		private long _serverTimeOffset;
		private int _softCurrency;
		private int _hardCurrency;
		private int _chips;
		private int _goldChips;
		private int _playerLevel;
		private long _playerExperience;
		private string playerId;
		private GalaxyExplorationData _galaxyExplorationData = new GalaxyExplorationData();

		public event Action<int> ChipsChanged = _ => { };
		public event Action<int> GoldChipsChanged = _ => { };
		public event Action<int> SoftCurrencyChanged = _ => { };
		public event Action<int> HardCurrencyChanged = _ => { };

		public event Action AdDataChanged = () => { };

		public event Action<ClassBattleData> ClassBattleDataChanged = _ => { };

		public event Action<ExchangeData> ExchangeDataChanged = _ => { };

		public event Action<BoostersData> BoostersDataChanged = _ => { };

		public event Action<ShipSchemesData> ShipSchemesDataChanged = _ => { };

		public event Action PlayerLevelChanged = () => { };

		public List<ShipTrialData> ShipTrials = new List<ShipTrialData>();
		public List<string> FfaShips = new List<string>();
		public List<string> DailyQuestClaimed { get; } = new List<string>();

		public PurchasesData Purchases = new PurchasesData();
		public FreeOffersData FreeOffersData = new FreeOffersData();
		
		public ReferredShipsData ReferredShips = new ReferredShipsData();

		public ModulesData ModulesData { get; set; } = new ModulesData();

		public BoostersData Boosters { get; set; } = new BoostersData();

		public TutorialData TutorialData { get; set; } = new TutorialData();

		public ClassBattleData ClassBattleData { get; private set; } = new ClassBattleData();

		public ExchangeData ExchangeData { get; private set; } = new ExchangeData(-1L, null);

		public string Nickname = "default";

		public bool IsPremium => PurchaseCount > 0;

		public int PurchaseCount { get; set; }

		/// <summary>
		/// Stores a deadline and returns the seconds left, clamped at zero. Example: at ServerTime
		/// 1000, setting 300 stores 1300; at 1200 the getter returns 100, and at 1400 it returns 0.
		/// </summary>
		public long FfaTimer
		{
			get => Math.Max(0, _ffaResetTime - ServerTime);
			set => _ffaResetTime = ServerTime + value;
		}
		
		public long LastLoginTime { get; set; }

		public long CreationTime { get; set; }

		public AdData AdData { get; private set; }

		/// <summary>
		/// Ordered by ascending MinLevel, which Title relies on when it scans from the end.
		/// </summary>
		private readonly List<TitleData> _titles = new List<TitleData>
		{
			new TitleData{MinLevel = 1, Title = "%TITLE_1%"},
			new TitleData{MinLevel = 5, Title = "%TITLE_2%"},
			new TitleData{MinLevel = 8, Title = "%TITLE_3%"},
			new TitleData{MinLevel = 11, Title = "%TITLE_4%"},
			new TitleData{MinLevel = 14, Title = "%TITLE_5%"},
			new TitleData{MinLevel = 17, Title = "%TITLE_6%"},
			new TitleData{MinLevel = 20, Title = "%TITLE_7%"},
			new TitleData{MinLevel = 23, Title = "%TITLE_8%"},
			new TitleData{MinLevel = 26, Title = "%TITLE_9%"},
			new TitleData{MinLevel = 29, Title = "%TITLE_10%"},
			new TitleData{MinLevel = 32, Title = "%TITLE_11%"},
			new TitleData{MinLevel = 35, Title = "%TITLE_12%"},
			new TitleData{MinLevel = 38, Title = "%TITLE_13%"},
			new TitleData{MinLevel = 41, Title = "%TITLE_14%"},
			new TitleData{MinLevel = 44, Title = "%TITLE_15%"},
			new TitleData{MinLevel = 47, Title = "%TITLE_16%"},
			new TitleData{MinLevel = 50, Title = "%TITLE_17%"},
		};

		public string PlayerId
		{
			get
			{
				// Loaded lazily from PlayerPrefs on first read; stays null if the key has never
				// been written.
				if(playerId == null &&
				   PlayerPrefs.HasKey(PlayerIdKey))
				{
					playerId = PlayerPrefs.GetString(PlayerIdKey);
				}

				return playerId;
			}
			set
			{
				playerId = value;
				PlayerPrefs.SetString(PlayerIdKey, playerId);
				PlayerPrefs.Save();
			}
		}

		/// <summary>
		/// Scans from the highest threshold down and returns the first whose MinLevel is at or
		/// below PlayerLevel. Example: level 12 skips 50 down to 14 and stops at 11, giving
		/// %TITLE_4%. A level below 1 falls through to %TITLE_UNKNOWN%.
		/// </summary>
		public string Title
		{
			get
			{
				for(int i = _titles.Count - 1; i >= 0; i--)
				{
					if(_titles[i].MinLevel <= PlayerLevel)
					{
						return Localizer.Instance.Convert(_titles[i].Title);
					}
				}
				return Localizer.Instance.Convert("%TITLE_UNKNOWN%");
			}
		}

		public long PlayerExperience
		{
			get => !FirstTimeFlow.Instance.fakeStatistics ? _playerExperience : FirstTimeFlow.Instance.fakeExperience;
			set
			{
				if(FirstTimeFlow.Instance.fakeStatistics)
				{
					FirstTimeFlow.Instance.fakeExperience = value;
					return;
				}
				
				_playerExperience = value;
			}
		}

		public int Chips
		{
			// Reads 0 in fake mode. The setter still stores and reports the real value.
			get => !FirstTimeFlow.Instance.fakeStatistics ? _chips : 0;
			set
			{
				_chips = value;
				ChipsChanged(_chips);
			}
		}

		public int GoldChips
		{
			get => !FirstTimeFlow.Instance.fakeStatistics ? _goldChips : 0;
			set
			{
				_goldChips = value;
				GoldChipsChanged(_goldChips);
			}
		}

		public int SoftCurrency
		{
			// In fake mode the getter shows FirstTimeFlow's fake amount, while the setter keeps
			// writing the real field and raises the event with it.
			get => !FirstTimeFlow.Instance.fakeStatistics ? _softCurrency : FirstTimeFlow.Instance.fakeSoft;
			set
			{
				_softCurrency = value;
				SoftCurrencyChanged(_softCurrency);
			}
		}

		public int HardCurrency
		{
			get => !FirstTimeFlow.Instance.fakeStatistics ? _hardCurrency : FirstTimeFlow.Instance.fakeHard;
			set
			{
				_hardCurrency = value;
				HardCurrencyChanged(_hardCurrency);
			}
		}

		public int PlayerLevel
		{
			get => !FirstTimeFlow.Instance.fakeStatistics ? _playerLevel : FirstTimeFlow.Instance.fakeLevel;
			set
			{
				// Compares against the real field, not the possibly fake getter, and raises
				// PlayerLevelChanged only on a real change. SetLevelSilently changes the level
				// without the event.
				if(_playerLevel != value)
				{
					SetLevelSilently(value);
					PlayerLevelChanged();
				}
			}
		}

		public ConversionData ConversionData { get; set; }

		public int RerollForAdCount { get; set; }

		public long RerollForAdCooldownEnd { get; set; }

		/// <summary>
		/// Whole days since creation, truncated. It is 0 when CreationTime is unset (zero or
		/// negative) or not yet passed. Example: 2.5 days' worth of seconds gives 2.
		/// </summary>
		public int DaysInGame =>
			CreationTime <= 0 || ServerTime <= CreationTime ? 0 : (int)((ServerTime - CreationTime) / Services.TimeConsts.SecondsInDay);

		private ShipSchemesData _shipSchemes = new ShipSchemesData();

		public ShipSchemesData ShipSchemes
		{
			get => _shipSchemes;
			set
			{
				// The same instance is ignored, so ShipSchemesDataChanged fires only on
				// replacement.
				if(_shipSchemes == value) return;
				_shipSchemes = value;

				ShipSchemesDataChanged(_shipSchemes);
			}
		}

		/// <summary>
		/// Time.unscaledTime counts seconds since startup, so only the offset is stored. Example:
		/// setting 5000 when unscaledTime is 10.7 stores 4990, since the cast truncates to 10; at
		/// unscaledTime 70.2 the getter returns 5060.
		/// </summary>
		public long ServerTime
		{
			get => _serverTimeOffset + (long) Time.unscaledTime;
			set => _serverTimeOffset = value - (long) Time.unscaledTime;
		}

		/// <summary>
		/// Same offset as ServerTime, but keeps the fractional seconds of unscaledTime.
		/// </summary>
		public decimal ServerTimeExact => _serverTimeOffset + (decimal) Time.unscaledTime;

		public float MoneySpent { get; set; }

		public List<Campaign.Data.CampaignData> Campaigns { get; set;  } = new List<Campaign.Data.CampaignData>();

		public ReadOnlyCollection<string> GetTechUnlocks() =>
			_techUnlocks.AsReadOnly();

		public bool IsTechUnlocked(string id) => _techUnlocks.Contains(id);
		
		/// <summary>
		/// Returns a copy in normal mode. In fake mode it returns FirstTimeFlow's own list, so
		/// changes by the caller reach that list.
		/// </summary>
		public List<string> GetFakeTechUnlocks()
		{
			if (!FirstTimeFlow.Instance.fakeStatistics) return new List<string>(GetTechUnlocks());
			return FirstTimeFlow.Instance.fakeTechs;
		}
		
		public bool IsFakeTechUnlocked(string id)
		{
			if(!FirstTimeFlow.Instance.fakeStatistics) return _techUnlocks.Contains(id);
			return FirstTimeFlow.Instance.fakeTechs.Contains(id);
		}

		public PlayerData()
		{
			StarterPacks = new StarterPacksData(null);
		}

		/// <summary>
		/// Copies the input, so later changes to techs are not seen. Pass silently to skip
		/// TechsUnlocksChangedEvent.
		/// </summary>
		public void SetTechUnlocks(ICollection<string> techs, bool silently = false)
		{
			_techUnlocks = new List<string>(techs);
			if(!silently)
			{
				EventManager.Send(new TechsUnlocksChangedEvent(GetTechUnlocks()));
			}
		}

		/// <summary>
		/// Appends and sends a TechUnlockedEvent on every call; IsTechUnlocked then finds it
		/// through Contains.
		/// </summary>
		public void AddTechUnlocks(string tech)
		{
			_techUnlocks.Add(tech);
			EventManager.Send(new Events.TechUnlockedEvent(tech));
		}

		private List<string> _techUnlocks = new List<string>();
		private readonly List<string> _enemyNames = new List<string>();

		/// <summary>
		/// Fills the cache on first use from the "EnemyNames" pref, or from the built-in names when
		/// the stored list is null or empty, then picks one at random.
		/// </summary>
		public string GetRandomEnemyName()
		{
			if(_enemyNames.Count == 0)
			{
				var temp = CustomSerializer.Deserialize<List<string>>
					(PlayerPrefs.GetString("EnemyNames") ?? string.Empty);
				_enemyNames.AddRange(temp.IsNullOrEmpty() ? GetDefaultNames() : temp);
			}
			return _enemyNames.GetRandomItem();
		}

		public void SetLevelSilently(int level)
		{
			_playerLevel = level;
		}

		/// <summary>
		/// Names containing the marker words are never stored. The cache is seeded with the
		/// defaults first, so it starts at 5. Below 15 a name is added only if new, and a duplicate
		/// returns without saving. At 15 or more a random entry is replaced. The result is written
		/// back to PlayerPrefs.
		/// </summary>
		public void InsertEnemyName(string name)
		{
			if(name.Contains("default")
			   || name.Contains("Training")
			   || name.Contains("Challenger"))
				return;

			if(_enemyNames.Count == 0) _enemyNames.AddRange(GetDefaultNames());

			if(_enemyNames.Count < 15)
			{
				if(!_enemyNames.AddUnique(name)) return;
			}
			else
			{
				_enemyNames.ReplaceRandom(name);
			}
			PlayerPrefs.SetString("EnemyNames",
				CustomSerializer.Serialize(_enemyNames));
		}

		/// <summary>
		/// Falls back to "#" plus the player id when the nickname is empty or still "default", and
		/// to "N/A" when no id exists.
		/// </summary>
		public string GetNicknameOrId()
		{
			if(string.IsNullOrEmpty(Nickname) || Nickname == "default")
			{
				return PlayerId != null ? $"#{PlayerId}" : "N/A";
			}
			return Nickname;
		}

		private List<string> GetDefaultNames()
		{
			var defaultNames = new List<string>
			{
				"EO Ribatzki",
				"EO Admiral",
				"EO Juhoomi",
				"EO Zamp",
				"EO Sajur"
			};

			return defaultNames;
		}

		public void SetClassBattleData(ClassBattleData data)
		{
			ClassBattleData = data;
			ClassBattleDataChanged?.Invoke(data);
		}

		public void SetExchangeData(ExchangeData data)
		{
			ExchangeData = data;
			ExchangeDataChanged?.Invoke(data);
		}

		private struct TitleData
		{
			public int MinLevel;
			public string Title;
		}

		/// <summary>
		/// Reads PlayerPrefs on every call. A stored value that fails to deserialize is discarded,
		/// giving an empty set.
		/// </summary>
		private HashSet<string> GetSeenGalaxies()
		{
			HashSet<string> seenGalaxies = null;
			if(PlayerPrefs.HasKey(SeenGalaxiesKey))
			{
				try
				{
					seenGalaxies = CustomSerializer.Deserialize<HashSet<string>>(PlayerPrefs.GetString(SeenGalaxiesKey));
				}
				catch(Exception)
				{
				}
			}

			seenGalaxies ??= new HashSet<string>();
			return seenGalaxies;
		}

		/// <summary>
		/// Returns true only the first time an id is seen, and writes PlayerPrefs only then.
		/// </summary>
		public bool MarkAsSeen(GalacticCoordinatesSettings settings)
		{
			var seenGalaxies = GetSeenGalaxies();
			if(seenGalaxies.Add(settings.Id))
			{
				PlayerPrefs.SetString(SeenGalaxiesKey, CustomSerializer.Serialize(seenGalaxies));
				return true;
			}
			return false;
		}

		public GalaxyExplorationData GalaxyExplorationData
		{
			get => _galaxyExplorationData;
			set
			{
				// Same instance: no event. Otherwise the flags are computed against the old data
				// before it is replaced, so subscribers learn which parts differ.
				if(ReferenceEquals(_galaxyExplorationData, value))
				{
					return;
				}
				GalaxyExplorationDataChangedEventArgs args = new GalaxyExplorationDataChangedEventArgs
				{
					CoordinatesChanged = !_galaxyExplorationData.CoordinatesEquals(value),
					ScannerEnergyChanged = !_galaxyExplorationData.EnergyEquals(value)
				};
				_galaxyExplorationData = value;
				GalaxyExplorationDataChanged?.Invoke(args);
			}
		}

		/// <summary>
		/// Returns the change applied. Example: 100 to 150 returns 50. The old value comes from the
		/// getter, so in fake mode the delta is measured from the fake amount.
		/// </summary>
		public int SetSoft(int newValue)
		{
			int tmp = SoftCurrency;
			SoftCurrency = newValue;
			return newValue - tmp;
		}

		public int SetHard(int newValue)
		{
			int tmp = HardCurrency;
			HardCurrency = newValue;
			return newValue - tmp;
		}

		/// <summary>
		/// Replaces the ad data and raises AdDataChanged even if the same object is passed.
		/// </summary>
		public void SetAdData(AdData data)
		{
			AdData = data;
			AdDataChanged();
		}
	}
}
