/*
 * Tracks player statistics and achievements as a singleton that listens for game events, counts
 * them into a string-keyed dictionary of integers, and unlocks achievement ids when counters cross
 * thresholds. Every Add or Set writes the whole record to stats.json in the persistent data
 * folder. UploadFile sends the same serialized record to the server, usually at the end of an
 * event handler. Unlocks are also reported to the platform games service when the player is logged
 * in, and SyncAchievements re-reports any that the service lacks. DeserializeData merges server
 * data over the local file and announces the result with AchievementsLoadedEvent.
 */
using System.Collections.Generic;
using System.IO;
using Battle;
using Data;
using UnityEngine;
using Serializer;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Linq;
using Utils.GamesService;

public class Achievements : BehaviourSingleton<Achievements>
{
    public const string DailyLosingKey = "dailyLosing";
    /// <summary>
    /// Cap for the DailyLosing counter; once a loss brings it to this value, further losses leave
    /// it unchanged.
    /// </summary>
    public const int DailyLosingMax = 1;

    public int DailyLosing { get; private set; }

    /// <summary>
    /// Cached copies of daily stats, filled by GetDaily and by the handlers that increment them;
    /// each handler compares the cached value against its cap before calling Add.
    /// </summary>
    public float daily20Battles;
    public float daily10BattlesWin;
    public float dailyWins3;
    public float daily2BattleFlotillas;
    public float dailyClaimRewardsFriends;
    public float dailyFreePurchases;
    
    /// <summary>
    /// Catalogue of achievements known to the games service; UnlockAchievementDirect reports only
    /// ids found here, though the saved record accepts any id as unlocked.
    /// </summary>
    public static readonly List<Achievement> achievements = new List<Achievement>()
    {
        //winstreaks
        new Achievement() { id = "ws1", title = "%ACHIEVEMENT_WS1%", description = "%ACHIEVEMENT_WS1_DESC%" },
        new Achievement() { id = "ws3", title = "%ACHIEVEMENT_WS3%", description = "%ACHIEVEMENT_WS3_DESC%" },
        new Achievement() { id = "ws5", title = "%ACHIEVEMENT_WS5%", description = "%ACHIEVEMENT_WS5_DESC%" },
        new Achievement() { id = "ws10", title = "%ACHIEVEMENT_WS10%", description = "%ACHIEVEMENT_WS10_DESC%" },
        new Achievement() { id = "ws15", title = "%ACHIEVEMENT_WS15%", description = "%ACHIEVEMENT_WS15_DESC%" },
        new Achievement() { id = "ws25", title = "%ACHIEVEMENT_WS25%", description = "%ACHIEVEMENT_WS25_DESC%" },
        //ships
        new Achievement() { id = "fss", title = "%ACHIEVEMENT_FSS%", description = "%ACHIEVEMENT_FSS_DESC%" },
        new Achievement() { id = "fsb", title = "%ACHIEVEMENT_FSB%", description = "%ACHIEVEMENT_FSB_DESC%" },
        new Achievement() { id = "sbu50", title = "%ACHIEVEMENT_SBU_50%", description = "%ACHIEVEMENT_SBU_50_DESC%" },
        new Achievement() { id = "sbu100", title = "%ACHIEVEMENT_SBU_100%", description = "%ACHIEVEMENT_SBU_100_DESC%" },
        new Achievement() { id = "sbu250", title = "%ACHIEVEMENT_SBU_250%", description = "%ACHIEVEMENT_SBU_250_DESC%" },
        new Achievement() { id = "sbu1000", title = "%ACHIEVEMENT_SBU_1000%", description = "%ACHIEVEMENT_SBU_1000_DESC%" },
        new Achievement()
            { id = "sbu5000", title = "%ACHIEVEMENT_SBU_5000%", description = "%ACHIEVEMENT_SBU_5000_DESC%" },
        new Achievement()
            { id = "sbu10000", title = "%ACHIEVEMENT_SBU_10000%", description = "%ACHIEVEMENT_SBU_10000_DESC%" },
        //leagues
        new Achievement() { id = "lei", title = "%ACHIEVEMENT_L1%", description = "%ACHIEVEMENT_L1_DESC%" },
        new Achievement() { id = "leb", title = "%ACHIEVEMENT_L2%", description = "%ACHIEVEMENT_L2_DESC%" },
        new Achievement() { id = "les", title = "%ACHIEVEMENT_L3%", description = "%ACHIEVEMENT_L3_DESC%" },
        new Achievement() { id = "leg", title = "%ACHIEVEMENT_L4%", description = "%ACHIEVEMENT_L4_DESC%" },
        new Achievement() { id = "lep", title = "%ACHIEVEMENT_L5%", description = "%ACHIEVEMENT_L5_DESC%" },
        new Achievement() { id = "led", title = "%ACHIEVEMENT_L6%", description = "%ACHIEVEMENT_L6_DESC%" },
        new Achievement() { id = "lec", title = "%ACHIEVEMENT_L7%", description = "%ACHIEVEMENT_L7_DESC%" },
        new Achievement() { id = "lem", title = "%ACHIEVEMENT_L8%", description = "%ACHIEVEMENT_L8_DESC%" },
        //technologies
        new Achievement() { id = "tu10", title = "%ACHIEVEMENT_TECH_1%", description = "%ACHIEVEMENT_TECH_1_DESC%" },
        new Achievement() { id = "tu20", title = "%ACHIEVEMENT_TECH_2%", description = "%ACHIEVEMENT_TECH_2_DESC%" },
        new Achievement() { id = "tu30", title = "%ACHIEVEMENT_TECH_3%", description = "%ACHIEVEMENT_TECH_3_DESC%" },
        new Achievement() { id = "tu40", title = "%ACHIEVEMENT_TECH_4%", description = "%ACHIEVEMENT_TECH_4_DESC%" },
        new Achievement() { id = "tu50", title = "%ACHIEVEMENT_TECH_5%", description = "%ACHIEVEMENT_TECH_5_DESC%" },
        //battle
        new Achievement() { id = "bhls", title = "%ACHIEVEMENT_BHLS%", description = "%ACHIEVEMENT_BHLS_DESC%" },
        new Achievement() { id = "ltlls", title = "%ACHIEVEMENT_LTLLS%", description = "%ACHIEVEMENT_LTLLS_DESC%" },
        new Achievement() { id = "sbf2m", title = "%ACHIEVEMENT_SBF2M%", description = "%ACHIEVEMENT_SBF2M_DESC%" },
        new Achievement() { id = "bsws", title = "%ACHIEVEMENT_BSWS%", description = "%ACHIEVEMENT_BSWS_DESC%" }
    };

    /// <summary>
    /// Rebuilt on every access from Unity's persistent data folder; the local save, the load and
    /// the delete in Clear all use it.
    /// </summary>
    public static string AchievementsPath => Application.persistentDataPath + @"/stats.json";

    public class AchievementsLoadedEvent : EventManager.IEvent
    {
    }
    
    /// <summary>
    /// Serialized record shared by the local file and the server upload: counters in stats,
    /// unlocked ids in achievements, free-form strings in _dailyQuestData, plus the nickname and
    /// Unix-second timestamps of the last save and of RegisterStartTime.
    /// </summary>
    private class AchievementData
    {
        public long time;
        public long startTime;
        public string nickname;
        public Dictionary<string, int> stats = new Dictionary<string, int>();
        public Dictionary<string, string> _dailyQuestData = new Dictionary<string, string>();
        public List<string> achievements = new List<string>();
    }

    private AchievementData m_data = new AchievementData();

    public class Achievement
    {
        public string id;
        public string title;
        public string description;
    }

    private static void Log(string message)
    {
        Debug.Log(message);
    }
    
    private static void LogWarning(string message)
    {
        Debug.LogWarning(message);
    }

    /// <summary>
    /// Handlers are attached only when the base class leaves this instance alive, so an instance
    /// marked destroyed subscribes to nothing.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (m_isDestroyed)
        {
            return;
        }

        EventManager.Attach<ShipBuiltEvent>(OnShipBuilt);
        EventManager.Attach<Events.BattleEndedEvent>(OnBattleEnded);
        EventManager.Attach<TechsUnlocksChangedEvent>(OnTechsChanged);
        EventManager.Attach<Events.TechUnlockedEvent>(OnTechUnlocked);
        EventManager.Attach<RatingChangedEvent>(OnRatingChanged);
        EventManager.Attach<Events.BattleFlotillasEndedEvent>(OnBattleFlotillasEnded);
        EventManager.Attach<ClaimRewardsFriends>(OnClaimRewardsFriends);
        EventManager.Attach<DailyFreePurchasesEvent>(OnDailyFreePurchasesEvent);
    }

    /// <summary>
    /// Mirrors Awake: an instance marked destroyed never attached handlers, so it skips detaching.
    /// </summary>
    private void OnDestroy()
    {
        if (m_isDestroyed)
        {
            return;
        }

        EventManager.Detach<ShipBuiltEvent>(OnShipBuilt);
        EventManager.Detach<Events.BattleEndedEvent>(OnBattleEnded);
        EventManager.Detach<TechsUnlocksChangedEvent>(OnTechsChanged);
        EventManager.Detach<Events.TechUnlockedEvent>(OnTechUnlocked);
        EventManager.Detach<RatingChangedEvent>(OnRatingChanged);
        EventManager.Detach<Events.BattleFlotillasEndedEvent>(OnBattleFlotillasEnded);
        EventManager.Detach<ClaimRewardsFriends>(OnClaimRewardsFriends);
        EventManager.Detach<DailyFreePurchasesEvent>(OnDailyFreePurchasesEvent);
    }

    /// <summary>
    /// Returns a copy, so callers such as SyncAchievements can iterate while unlocks change the
    /// stored list.
    /// </summary>
    public List<string> GetUnlockedAchievements()
    {
        if (m_data.achievements != null)
            return new List<string>(m_data.achievements);
        return new List<string>();
    }

    /// <summary>
    /// Counts at most one free purchase per day: once the cached value reaches 1 the stat is not
    /// incremented, but the record is still uploaded.
    /// </summary>
    public void OnDailyFreePurchasesEvent(DailyFreePurchasesEvent e)
    {
        if (dailyFreePurchases < 1)
        {
            dailyFreePurchases = Add("dailyFreePurchases");
        }

        UploadFile();
    }

    /// <summary>
    /// Keeps the highest rating seen in TopRating; Set saves locally, but nothing is uploaded here.
    /// </summary>
    private void OnRatingChanged(RatingChangedEvent e)
    {
        if (e.Rating > Get("TopRating"))
        {
            Set("TopRating", e.Rating);
        }
    }
    public void OnClaimRewardsFriends(ClaimRewardsFriends e)
    {
        if (dailyClaimRewardsFriends < 1)
        {
            dailyClaimRewardsFriends = Add("dailyClaimRewardsFriends");
        }

        UploadFile();
    }

    public int GetMaxRating()
    {
        return 0;
    }

    public void SetSeenShip(int value)
    {
        Set("ShipSeen", value);
    }

    /// <summary>
    /// True when ShipSeen is zero, which includes a key that has never been set, because Get
    /// creates it with 0.
    /// </summary>
    public bool HasNewShip()
    {
        return (Get("ShipSeen") == 0);
    }

    private void OnTechsChanged(TechsUnlocksChangedEvent e)
    {
        RefreshTechs(e.UnlockList);
    }

    private void OnTechUnlocked(Events.TechUnlockedEvent techUnlockedEvent)
    {
        RefreshTechs(Singleton<PlayerData>.Instance.GetTechUnlocks());
    }

    /// <summary>
    /// Stores the unlock count and requests every tier at or below it; for 35 techs, tu10, tu20 and
    /// tu30 are requested, and tiers already held return early inside UnlockAchievement.
    /// </summary>
    private void RefreshTechs(ICollection techs)
    {
        var num = techs.Count;
        Set("TechsUnlocked", num);
        if (num >= 10)
        {
            UnlockAchievement("tu10");
        }

        if (num >= 20)
        {
            UnlockAchievement("tu20");
        }

        if (num >= 30)
        {
            UnlockAchievement("tu30");
        }

        if (num >= 40)
        {
            UnlockAchievement("tu40");
        }

        if (num >= 50)
        {
            UnlockAchievement("tu50");
        }

        UploadFile();
    }

    private void OnBattleEnded(Events.BattleEndedEvent e)
    {
        // Only battles of type BattleType.Battle count; other battle types change no stats and
        // trigger no upload.
        if (e.BattleType != BattleType.Battle)
        {
            return;
        }

        Add("ShipsLost", e.ShipsLostCount);
        // Add returns the running total, so thresholds are checked against lifetime destroyed
        // ships, not this battle's count; with 45 stored and 7 destroyed, the total 52 unlocks
        // sbu50.
        var shipsDestroyed = Add("ShipsDestroyed", e.ShipsDestroyedCount);
        if (shipsDestroyed >= 50)
        {
            UnlockAchievement("sbu50");
        }

        if (shipsDestroyed >= 100)
        {
            UnlockAchievement("sbu100");
        }

        if (shipsDestroyed >= 250)
        {
            UnlockAchievement("sbu250");
        }

        if (shipsDestroyed >= 1000)
        {
            UnlockAchievement("sbu1000");
        }

        if (shipsDestroyed >= 5000)
        {
            UnlockAchievement("sbu5000");
        }

        if (shipsDestroyed >= 10000)
        {
            UnlockAchievement("sbu10000");
        }

        // For players below level 3 the stored daily stats are zeroed on every counted battle; the
        // cached float fields are not reloaded by this call.
        if (PlayerData.Instance.PlayerLevel < 3)
        {
            ResetDaily();
        }

        // Stops counting once the cached value reaches 12; the Add result refreshes the cache.
        if (daily20Battles < 12)
        {
            daily20Battles = Add("Daily20Battles");
        }

        if (e.IsVictory)
        {
            // Progress toward three wins; the loss branch zeroes it while still below 3, so win,
            // win, loss, win gives 1, 2, 0, 1, and a reached 3 is kept.
            if (dailyWins3 < 3)
            {
                dailyWins3 = Add("dailyWins3");
            }

            if (daily10BattlesWin < 5)
            {
                daily10BattlesWin = Add("Daily10BattlesWin");
            }

            if (e.LevelDifference < -8)
            {
                UnlockAchievement("bhls");
            }

            if (e.Duration > 120f)
            {
                UnlockAchievement("sbf2m");
            }

            if (e.EnemyCount > 1)
            {
                UnlockAchievement("bsws");
            }
            
            Add("BattlesWon");

            // The streak grows by one per win and is zeroed on a loss, so reaching a streak of 5
            // requests ws1, ws3 and ws5 on that win.
            var winStreak = Add("WinStreak");
            if (winStreak >= 1)
            {
                UnlockAchievement("ws1");
            }

            if (winStreak >= 3)
            {
                UnlockAchievement("ws3");
            }

            if (winStreak >= 5)
            {
                UnlockAchievement("ws5");
            }

            if (winStreak >= 10)
            {
                UnlockAchievement("ws10");
            }

            if (winStreak >= 15)
            {
                UnlockAchievement("ws15");
            }

            if (winStreak >= 25)
            {
                UnlockAchievement("ws25");
            }
        }
        else
        {
            // Counts at most DailyLosingMax losses; the property keeps the returned stat value.
            if (DailyLosing < DailyLosingMax)
            {
                DailyLosing = Add(DailyLosingKey);
            }

            if (dailyWins3 < 3)
            {
                dailyWins3 = Set("dailyWins3", 0);
            }

            if (e.LevelDifference > 8)
            {
                UnlockAchievement("ltlls");
            }

            Set("WinStreak", 0);
            Add("BattlesLost");
        }

        UploadFile();
    }
    
    /// <summary>
    /// Increments on every flotilla battle without a cap, unlike the other daily counters.
    /// </summary>
    public void OnBattleFlotillasEnded(Events.BattleFlotillasEndedEvent e)
    {
        daily2BattleFlotillas = Add("daily2BattleFlotillas");
        UploadFile();
    }

    /// <summary>
    /// Zeroes the stored daily stats and uploads them; the cached fields keep their old values
    /// until GetDaily runs.
    /// </summary>
    public void ResetDaily()
    {
        Set("Daily20Battles", 0);
        Set("Daily10BattlesWin", 0);
        Set("dailyWins3", 0);
        Set(DailyLosingKey, 0);
        Set("daily2BattleFlotillas", 0);
        Set("dailyClaimRewardsFriends", 0);
        Set("dailyFreePurchases", 0);
        UploadFile();
    }

    /// <summary>
    /// Reloads each cached daily field from the stats dictionary; keys missing from the record are
    /// created as 0 without saving.
    /// </summary>
    public void GetDaily()
    {
        daily20Battles = Get("Daily20Battles");
        daily10BattlesWin = Get("Daily10BattlesWin");
        dailyWins3 = Get("dailyWins3");
        DailyLosing = Get(DailyLosingKey);
        daily2BattleFlotillas = Get("daily2BattleFlotillas");
        dailyClaimRewardsFriends = Get("dailyClaimRewardsFriends");
        dailyFreePurchases = Get("dailyFreePurchases");
    }

    /// <summary>
    /// Inserts or overwrites the value for key and returns what is now stored; it changes memory
    /// only, and the value is persisted by the next save or upload.
    /// </summary>
    public string AddDailyQuestData(string key, string val)
    {
        if (!m_data._dailyQuestData.ContainsKey(key))
            m_data._dailyQuestData.Add(key, "");
        m_data._dailyQuestData[key] = val;
        return m_data._dailyQuestData[key];
    }

    /// <summary>
    /// Saves the built-ship count; fsb unlocks on the first ship, and that unlock performs the
    /// upload.
    /// </summary>
    private void OnShipBuilt(ShipBuiltEvent e)
    {
        var num = Add("ShipsBuilt");
        if (num >= 1)
        {
            UnlockAchievement("fsb");
        }
    }
    
    public void UnlockLeagueAchi(string league)
    {
        UnlockAchievement(league);
    }

    /// <summary>
    /// When FirstTimeFlow reports fakeStatistics, nothing is recorded. Otherwise an id already
    /// present returns without saving, so repeated threshold checks cost nothing; a new id is
    /// stored, reported to the games service if logged in, then saved and uploaded.
    /// </summary>
    private void UnlockAchievement(string achievementId)
    {
        if (BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics) return;
        
        if (m_data.achievements.Contains(achievementId))
            return;


        m_data.achievements.Add(achievementId);
        var gameServices = GamesServiceController.Instance;
        if (gameServices != null && gameServices.IsLoggedIn)
            UnlockAchievementDirect(achievementId);
        SaveFile();
        UploadFile();
    }

    /// <summary>
    /// Ids outside the static catalogue stay in the local record but are never reported. The report
    /// passes 100 as progress, and its callback only logs.
    /// </summary>
    private void UnlockAchievementDirect(string achievementId)
    {
        if (achievements.Find((e) => { return e.id == achievementId; }) == null)
            return;
        
        Log("Reporting Achievement Complete : " + achievementId);
        if ((GamesServiceController.Instance != null))
        {
            GamesServiceController.Instance.ReportAchievement(achievementId, 100, (result) =>
            {
                Log("Games Service : Achievement Reported");
            });
        }
    }

    /// <summary>
    /// Re-reports stored unlocks that the logged-in service does not show as unlocked; nothing
    /// happens when logged out.
    /// </summary>
    public void SyncAchievements()
    {
        var gameServices = GamesServiceController.Instance;
        if (gameServices != null && gameServices.IsLoggedIn)
        {
            foreach (var achievementId in GetUnlockedAchievements())
            {
                if (!gameServices.IsAchievementUnlocked(achievementId))
                    UnlockAchievementDirect(achievementId);
            }
        }
    }

    public bool IsUnlocked(string achievementId)
    {
        return m_data.achievements.Contains(achievementId);
    }

    /// <summary>
    /// Missing keys are added with 0 first, so Get does not fail on an unknown key, and reading can
    /// add entries to the record.
    /// </summary>
    public int Get(string key)
    {
        AssertStats(key);
        return m_data.stats[key];
    }

    public int GetWins()
    {
        return Get("BattlesWon");
    }

    public int GetLoss()
    {
        return Get("BattlesLost");
    }
    
    /// <summary>
    /// Writes the whole record to disk on every call and returns the stored amount, which callers
    /// use to refresh cached fields.
    /// </summary>
    public int Set(string key, int amount)
    {
        AssertStats(key);
        m_data.stats[key] = amount;
        SaveFile();
        return m_data.stats[key];
    }

    /// <summary>
    /// Adds amount (default 1) to the counter, creating it at 0 first, saves, and returns the new
    /// total.
    /// </summary>
    private int Add(string key, int amount = 1)
    {
        AssertStats(key);
        m_data.stats[key] += amount;
        SaveFile();
        return m_data.stats[key];
    }

    private void AssertStats(string key)
    {
        if (!m_data.stats.ContainsKey(key))
        {
            m_data.stats.Add(key, 0);
        }
    }

    /// <summary>
    /// A missing or unreadable file leaves the current record untouched; content that fails to
    /// deserialize replaces it with an empty record, and a null result is ignored.
    /// </summary>
    private void LoadFile()
    {
        if (!File.Exists(AchievementsPath))
        {
            LogWarning("Achievements file does not exists! " + AchievementsPath);
            return;
        }

        try
        {
            var json = File.ReadAllText(AchievementsPath);
            try
            {
                var data = CustomSerializer.Deserialize<AchievementData>(json);
                if (data != null)
                {
                    m_data = data;
                }
            }
            catch (Exception)
            {
                LogWarning($"Couldn't deserialize achievements file! Length {json.Length}, Content: {json}");
                m_data = new AchievementData();
            }
        }
        catch (Exception)
        {
            LogWarning("Couldn't read achievements file: " + AchievementsPath);
        }
    }

    /// <summary>
    /// Stamps the current nickname and save time before serializing, so the file carries the time
    /// of its last write.
    /// </summary>
    public void SaveFile()
    {
        m_data.nickname = PlayerData.Instance.Nickname;
        m_data.time = UnixTimeNow();
        var data = CustomSerializer.Serialize(m_data, Formatting.None, true);
        File.WriteAllText(AchievementsPath, data);
    }
    
    public long UnixTimeNow()
    {
        // Seconds since the Unix epoch, truncated by the cast; a moment 90.7 seconds after the
        // epoch yields 90.
        var timeSpan = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0));
        return (long)timeSpan.TotalSeconds;
    }

    /// <summary>
    /// Only sets memory; the value reaches disk with the next Add, Set or SaveFile.
    /// </summary>
    public void RegisterStartTime()
    {
        m_data.startTime = UnixTimeNow();
    }
    
    public void UploadFile()
    {
        var data = CustomSerializer.Serialize(m_data, Formatting.None, true);
        ServerManager.Instance.SaveAchievements(data);
    }

    /// <summary>
    /// Merges server data over local data. The local file is loaded first; each server stat then
    /// overwrites its local value through Set, which saves once per key, while stats present only
    /// locally survive. The unlocked list is replaced outright, quest entries are merged key by
    /// key, and the gender stat (0 when absent) is applied before listeners are told the data is
    /// ready.
    /// </summary>
    internal void DeserializeData(string data)
    {
        LoadFile();
        if (m_data?.stats == null)
            m_data = new AchievementData();

        var settedData = CustomSerializer.Deserialize<AchievementData>(data);
        foreach (var key in settedData.stats.Keys)
        {
            AssertStats(key);
            Set(key, settedData.stats[key]);
        }

        m_data.achievements = settedData.achievements;
        foreach (var key in settedData._dailyQuestData.Keys)
        {
            AddDailyQuestData(key, settedData._dailyQuestData[key]);
        }
        
        PlayerData.Instance.Gender = (Genders)Get("gender");
        
        EventManager.Send(new AchievementsLoadedEvent());
    }

    /// <summary>
    /// Drops all in-memory data and deletes the local file, then sends the same loaded event so
    /// listeners refresh from the empty record.
    /// </summary>
    internal void Clear()
    {
        m_data = new AchievementData();
        File.Delete(AchievementsPath);
        
        EventManager.Send(new AchievementsLoadedEvent());
    }
}
