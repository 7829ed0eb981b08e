/*
 * Keeps the player's daily quest state in step with server responses. UpdateData, which takes JSON
 * or a parsed object, stores the next reset time, replaces the claimed-reward list, resets local
 * daily achievement progress when the response flags a reset, and then broadcasts
 * DailyQuestDataUpdated. ParseRewardResponse applies a claimed reward: it snapshots level,
 * currencies and experience, writes the server's new values, passes the response through
 * UpdateData, queues reward and level-up popups, and sends analytics. Reward tiers come from
 * Settings by quest id and player level, and the cheat methods set achievement counters directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Extensions;
using JetBrains.Annotations;
using Serializer;
using Server;
using Server.Request;
using Server.Response;
using UI.Popup;
using Zenject;

namespace DailyQuests
{
    public class DailyQuestService
    {
        [Inject] private readonly Settings _settings;
        [Inject] private readonly PlayerData _playerData;
        [Inject] private readonly PopupManager _popupManager;
        [Inject] private readonly PlayerService _playerService;
        [Inject] private readonly ServerManager _serverManager;

        /// <summary>
        /// Server time at or after which a new daily period starts; DailyQuestMonitor compares it
        /// against server time. It stays 0 until a response is applied.
        /// </summary>
        public int NextResetTime { get; private set; }
        
        /// <summary>
        /// Флаг перехода из экрана наград в экран профиля друга
        /// </summary>
        public bool FlagGoToFriend { get; set; }    

        [CanBeNull] private Achievements Achievements => BehaviourSingleton<Achievements>.Instance;

        public DailyQuestReward GetRewardSettings(string id, int lvl)
        {
            var dailyQuestSettings = _settings.DailyQuests?.FirstOrDefault(x => x.DailyId == id);
            if (dailyQuestSettings == null)
            {
                // An unknown id, or a missing DailyQuests list, throws instead of returning null.
                throw new Exception($"DailyQuestsSettings id={id} not found!");
            }
            var rewardsSettings = dailyQuestSettings.Rewards;

            // Takes the first tier whose MaxLevel exceeds lvl and falls back to the last tier.
            // Example: with tiers at 10 and 20, lvl 5 gets the first tier, lvl 10 the second, and
            // lvl 25 the second through the fallback. An empty Rewards list makes Last throw.
            return rewardsSettings.FirstOrDefault(x => x.MaxLevel > lvl) ?? rewardsSettings.Last(); 
        }
        
        public void UpdateData(string json)
        {
            // Null or empty JSON is ignored and the current state is left unchanged.
            if (json.IsNullOrEmpty())
            {
                return;
            }
            var response = CustomSerializer.Deserialize<GetDailyQuestDataResponse>(json);
            UpdateData(response);
        }

        public void UpdateData(GetDailyQuestDataResponse response)
        {
            // A null response changes nothing and sends no event.
            if (response == null)
            {
                return;
            }

            NextResetTime = response.NextResetTime;

            // The list is cleared even when the response carries none, so a non-null response's
            // list replaces the local one.
            _playerData.DailyQuestClaimed.Clear();
            if (!response.RewardClaimed.IsNullOrEmpty())
            {
                _playerData.DailyQuestClaimed.AddRange(response.RewardClaimed);
            }

            // Local achievement data is reset before the event goes out, so listeners see the
            // reset state.
            if (response.Reset)
            {
                ResetLocalData();
            }
            
            EventManager.Send(new DailyQuestDataUpdated());
        }

        public void ParseRewardResponse(string dailyId, string result)
        {
            // Snapshot taken before the response is applied. It is used to compute deltas and to
            // drive the level-up popups from the old level and experience.
            var oldLvl = _playerData.PlayerLevel;
            var oldHard = _playerData.HardCurrency;
            var oldSoft = _playerData.SoftCurrency;
            var oldExp = _playerData.PlayerExperience;

            var response = CustomSerializer.Deserialize<GetDailyQuestRewardResponse>(result);
            // A failed claim only refreshes the state carried by the response: no currency change,
            // popups or analytics.
            if (!response.Success)
            {
                UpdateData(response);
                return;
            }

            var deltaHard = 0;
            var deltaSoft = 0;
            var deltaExp = 0L;
            
            // Currencies arrive as absolute totals, and the delta is new minus old. Example: old
            // hard 50 and response Hard 70 give deltaHard 20 and set HardCurrency to 70. A missing
            // value leaves the balance unchanged and the delta at 0.
            if (response.Hard != null)
            {
                var hard = response.Hard.GetValueOrDefault();
                deltaHard = hard - oldHard;
                _playerData.HardCurrency = hard;
            }
            
            if (response.Soft != null)
            {
                var soft = response.Soft.GetValueOrDefault();
                deltaSoft = soft - oldSoft;
                _playerData.SoftCurrency = soft;
            }

            // Experience, unlike currency, arrives as a delta.
            if (response.DeltaExperience != null)
            {
                deltaExp = response.DeltaExperience.GetValueOrDefault();
            }

            // Level and experience are applied only when both are present.
            if (response.Level != null && response.Experience != null)
            {
                var lvl = response.Level.GetValueOrDefault();
                var exp = response.Experience.GetValueOrDefault();
                _playerService.SetLevelAndExperience(lvl, exp, false);
            }

            UpdateData(response);

            _popupManager.QueueRewardPopup(deltaHard, deltaSoft, deltaExp);
            // Level-up popups are derived from the experience gained and the level and experience
            // held before the claim.
            _popupManager.AddLevelUpPopupsToQueue(deltaExp, oldExp, oldLvl);

            var tracker = TrackerManager.Instance;
            tracker.PrepareEvent(TrackEventName.TE_DailyReward);
            tracker.AddEventAttribute("TaskID", dailyId);
            tracker.AddEventAttribute("RewardCredits", deltaSoft);
            tracker.AddEventAttribute("RewardCelestium", deltaHard);
            tracker.AddEventAttribute("RewardExp", (float)deltaExp);
            // The level before the claim is reported, not the new one.
            tracker.AddCurrentLevel(oldLvl);
            tracker.FlushPreparedEvent();
            AnalyticsManager.Instance.TrackCurrencyAccrual(deltaSoft, deltaHard);
        }

        private void ResetLocalData()
        {
            Achievements.ResetDaily();
            Achievements.SaveFile();
            Achievements.GetDaily();
        }

        internal void RequestDailyQuestData()
        {
            _serverManager.Send(new GetDailyQuestDataRequest());
        }

        public void CheatCompleteDaily()
        {
            // Sets every listed daily counter to its target so the quests read as complete. The
            // targets match the maxima used by CheatProgressDaily.
            Achievements.Set("Daily20Battles", 20);
            Achievements.Set("Daily10BattlesWin", 10);
            Achievements.Set("dailyWins3", 3);
            Achievements.Set("dailyLosing", 1);
            Achievements.Set("daily2BattleFlotillas", 2);
            Achievements.Set("dailyClaimRewardsFriends", 1);
            Achievements.Set("dailyFreePurchases", 3);

            // Saves, reloads daily data and uploads, then notifies listeners the same way a server
            // refresh does.
            Achievements.SaveFile();
            Achievements.GetDaily();
            Achievements.UploadFile();
            EventManager.Send(new DailyQuestDataUpdated());
        }

        public void CheatProgressDaily()
        {
            // Advances each counter by one, capped at its target.
            Inc("Daily20Battles", 20);
            Inc("Daily10BattlesWin", 10);
            Inc("dailyWins3", 3);
            Inc("dailyLosing", 1);
            Inc("daily2BattleFlotillas", 2);
            Inc("dailyClaimRewardsFriends", 1);
            Inc("dailyFreePurchases", 3);

            Achievements.SaveFile();
            Achievements.GetDaily();
            Achievements.UploadFile();
            EventManager.Send(new DailyQuestDataUpdated());
        }

        private void Inc(string key, int max)
        {
            // Example: a counter at 19 with max 20 becomes 20, at 20 it is left alone, and at 25
            // it is clamped down to 20.
            int v = Achievements.Get(key);
            if (v == max)
                return;
            v = Math.Min(max, v + 1);
            Achievements.Set(key, v);
        }
    }
}
