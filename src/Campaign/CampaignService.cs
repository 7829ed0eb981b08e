/*
 * Tracks which campaign mission is in progress and merges server-sent campaign progress into
 * player data. It also sends the mission-result and reward-claim requests. Campaign objects are
 * built from the global settings and grouped by GroupId, either in Initialize with a local config
 * or when a ConfigApplied event arrives. The group queries depend on that map. StartMission
 * enforces mission order and only one unfinished mission at a time, and CompleteMission or
 * AbortMission ends it. It also totals unclaimed rewards and shows campaign guide popups once
 * each, recording this in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Campaign.Data;
using Campaign.Settings;
using Newtonsoft.Json;
using Server.Request;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Campaign
{
    public class CampaignService : IInitializable, IDisposable
    {
        [Inject] private readonly global::Settings _settings;
        [Inject] private readonly DiContainer _instantiator;
        [Inject] private readonly ServerManager _serverManager;
        [Inject] private readonly global::Data.PlayerData _playerData;
        [Inject] private readonly PlayerService _playerService;
        [Inject] private readonly PopupManager _popupManager;

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check when
        /// nobody subscribes.
        /// </summary>
        public event Action<string, string> MissionCompleted = (campaign, mission) => {};
        public event Action<string, string> RewardTaken = (campaign, reward) => {};

        /// <summary>
        /// Unlike the current ids, this survives CompleteMission and AbortMission; only
        /// ResetLastPlayedCampaign clears it.
        /// </summary>
        public string LastPlayedCampaign { get; private set; }
        public string CurrentCampaign { get; private set; }
        public string CurrentMission { get; private set; }

        /// <summary>
        /// Campaign objects keyed by GroupId, each list in settings order; stays null until
        /// InitializeCampaigns runs.
        /// </summary>
        private IDictionary<string, List<Campaign>> _campaigns;

        public string CurrentMissionFull
        {
            // Joins the ids as "campaign.mission" for logs and error messages.
            get { return CurrentCampaign + "." + CurrentMission; }
        }

        private CampaignActionData GetActionData(string campaign, string action)
        {
            var campaignData = GetCampaignData(campaign);
            return campaignData.Actions.FirstOrDefault(x => x.Id == action);
        }

        public int GetSummarySoftCurrency(CampaignSettings campaignSettings)
        {
            // A reward counts only while its id is not among the completed actions: rewards of
            // 100, 50 and 25 soft currency with the 50 one claimed give 125.
            var completedActions = GetCompletedActions(campaignSettings.Id);
            return campaignSettings.Rewards.Where(x => !completedActions.Contains(x.Id)).Sum(campaignSettingsReward => campaignSettingsReward.SoftCurrency);
        }

        public int GetSummaryHardCurrency(CampaignSettings campaignSettings)
        {
            var completedActions = GetCompletedActions(campaignSettings.Id);
            return campaignSettings.Rewards.Where(x => !completedActions.Contains(x.Id)).Sum(campaignSettingsReward => campaignSettingsReward.HardCurrency);
        }

        public int GetSummaryExperienceCurrency(CampaignSettings campaignSettings)
        {
            var completedActions = GetCompletedActions(campaignSettings.Id);
            return campaignSettings.Rewards.Where(x => !completedActions.Contains(x.Id)).Sum(campaignSettingsReward => campaignSettingsReward.Experience);
        }

        /// <summary>
        /// Returns the module of the first unclaimed reward that has one, or null if none does.
        /// </summary>
        public string GetFirstModuleInRewards(CampaignSettings campaignSettings)
        {
            var completedActions = GetCompletedActions(campaignSettings.Id);
            return campaignSettings.Rewards.Where(x => !completedActions.Contains(x.Id))
                .FirstOrDefault(x => !string.IsNullOrEmpty(x.ModuleName))?.ModuleName;
        }

        public void ParseCampaignData(string input)
        {
            CampaignDataList campaignDataList = Serializer.CustomSerializer.Deserialize<CampaignDataList>(input);
            SetCampaignData(campaignDataList.Campaigns);
        }

        public void SetCampaignData(IEnumerable<CampaignData> campaigns)   {
            foreach (CampaignData campaignData in campaigns)  {
                SetCampaignData(campaignData);
            }
        }

        /// <summary>
        /// Replaces an entry with the same Id in its existing list position, or appends a new one;
        /// null entries are skipped.
        /// </summary>
        private void SetCampaignData(CampaignData campaignData)   {
            if (campaignData == null) {
                return;
            }

            List<CampaignData> playerCampaigns = _playerData.Campaigns;
            int index = playerCampaigns.FindIndex(c => c.Id == campaignData.Id);
            if (index >= 0) {
                playerCampaigns[index] = campaignData;
            }
            else {
                playerCampaigns.Add(campaignData);
            }
        }

        public void ResetLastPlayedCampaign()
        {
            LastPlayedCampaign = null;
        }

        public void StartMission(string newCampaignId, string newMissionId)
        {
            // Refuses to start while another mission is still current and not completed;
            // CompleteMission and AbortMission clear the current ids.
            if (CurrentMission != null && CurrentCampaign != null && !IsMissionCompleted(CurrentCampaign, CurrentMission))
            {
                throw new Exception("Can't start mission " + newCampaignId + "." + newMissionId
                                    + ". Last mission " + CurrentMissionFull + " was not ended");
            }

            // Mission order comes from the settings list, and the mission before this one must
            // already be completed.
            var prevMission = GetPreviousMission(newCampaignId, newMissionId);
            if (prevMission != null && !IsMissionCompleted(newCampaignId, prevMission))
            {
                throw new Exception("Can't start mission " + newCampaignId + "." + newMissionId
                                    + ". Previous mission " + newCampaignId + "." + prevMission + " was not ended");
            }

            CurrentMission = newMissionId;
            CurrentCampaign = newCampaignId;
            LastPlayedCampaign = newCampaignId;

            Debug.Log("CampaignService: start mission " + newCampaignId + "." + newMissionId);
        }

        public void AbortMission()
        {
            if (CurrentMission != null && CurrentCampaign != null) {
                Debug.Log("CampaignService: abort mission " + CurrentMissionFull);
                CurrentMission = null;
                CurrentCampaign = null;
            }
        }

        public void TakeReward(string campaignId, CampaignRewardSettings rewardSettings, Action onComplete)
        {
            _serverManager.Send(new TakeCampaignRewardRequest(campaignId, rewardSettings.Id, delegate(TakeCampaignRewardResult result)
            {
                Debug.Log($"TakeRewardResult: {result}");
                // Rewards are measured as the server's new totals minus the local ones before they
                // are overwritten: server soft 1500 against local 1200 reports 300.
                int rewardSoft = result.Soft - _playerData.SoftCurrency;
                int rewardHard = result.Hard - _playerData.HardCurrency;
                BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyAccrual(rewardSoft, rewardHard);
                _playerData.HardCurrency = result.Hard;
                _playerData.SoftCurrency = result.Soft;
                _playerData.AddTechUnlocks(rewardSettings.ModuleName);
                // The reward action is marked completed before onComplete runs, so the caller's
                // refresh shows it as claimed.
                GetActionData(campaignId, rewardSettings.Id).State = CampaignActionState.Completed;
                RewardTaken(campaignId, rewardSettings.Id);
                _playerService.SetLevelAndExperience(result.Level, result.Experience, true);

                onComplete?.Invoke();
                
                var tracker = BehaviourSingleton<TrackerManager>.Instance;
                tracker.PrepareEvent(TrackEventName.TE_CampaignReward);
                tracker.AddEventAttribute("RewardCredits", rewardSoft);
                tracker.AddEventAttribute("RewardCelestium", rewardHard);
                tracker.AddCurrentLevel();
                tracker.FlushPreparedEvent();
            }));
        }

        public bool IsMissionCompleted(string campaignId, string id)
        {
            var campaign = GetCampaignData(campaignId);
            if (campaign == null) return false;
            // False when the campaign progress or the action is missing.
            return campaign.Actions.FirstOrDefault(a => a.Id == id)?.IsCompleted ?? false;
        }

        public bool IsMissionAvailable(string campaignId, string id)
        {
            var campaign = GetCampaignData(campaignId);
            if (campaign == null) return false;
            return campaign.Actions.FirstOrDefault(a => a.Id == id)?.State == CampaignActionState.Available;
        }

        public string GetPreviousMission(string campaignId, string id)
        {
            var campaignSettings = GetCampaignSettings(campaignId);
            if (campaignSettings == null) return null;

            List<CampaignMissionSettings> missions = campaignSettings.Missions;
            var index = missions.FindIndex(x => x.Id == id);
            // An index of 0 is the first mission and -1 means not found; neither has a previous
            // mission.
            if (index < 1 || index > missions.Count) return null;

            return campaignSettings.Missions[index - 1].Id;
        }

        public CampaignSettings GetCampaignSettings(string id)
        {
            return _settings.Campaigns.FirstOrDefault(c => c.Id == id);
        }

        public CampaignData GetCampaignData(string id)
        {
            return _playerData.Campaigns.FirstOrDefault(c => c.Id == id);
        }

        public CampaignMissionSettings GetCurrentMissionSettings()
        {
            // Depends on CurrentCampaign and CurrentMission having been set by StartMission.
            return GetCampaignSettings(CurrentCampaign).Missions.FirstOrDefault(m => m.Id == CurrentMission);
        }

        public OpponentData GetOpponentData(CampaignMissionSettings missionSettings)
        {
            return Serializer.CustomSerializer.Deserialize<OpponentData>(missionSettings.EnemyData);
        }

        private IEnumerable<string> GetCompletedActions(string campaignId)
        {
            var campaignData = _playerData.Campaigns.FirstOrDefault(x => x.Id == campaignId);
            // Unlike GetCampaignData, a missing campaign here throws instead of returning null.
            if (campaignData == null) throw new Exception($"Campaign with id {campaignId} not found at player data");

            // The query is lazy and runs each time the callers' Contains checks walk it.
            return campaignData.Actions.Where(x => x.State == CampaignActionState.Completed).Select(x => x.Id);
        }

        public void CompleteMission(int slot, bool win)
        {
            Debug.Log("CampaignService: complete mission " + CurrentMissionFull);

            // The ids are copied because the fields are cleared right after sending, and the
            // server callback runs later but must still name the finished mission.
            string lastCurrentMission = CurrentMission;
            string lastCurrentCampaign = CurrentCampaign;

            var request = new CompleteCampaignMissionRequest(lastCurrentCampaign, lastCurrentMission, slot, win, delegate(CampaignData data)
            {
                SetCampaignData(data);
                if (win) MissionCompleted(lastCurrentCampaign, lastCurrentMission);

                var tracker = BehaviourSingleton<TrackerManager>.Instance;
                tracker.PrepareEvent(TrackEventName.TE_EndCampaignMission);
                tracker.AddEventAttribute("CampaignID", lastCurrentCampaign);
                tracker.AddEventAttribute("MissionID", lastCurrentMission);
                tracker.AddEventAttribute("Result", win ? "Win" : "Defeat");
                tracker.AddCurrentLevel();
                tracker.FlushPreparedEvent();
            });

            _serverManager.Send(request);

            // The fields are cleared at send time, not on response, so StartMission's
            // unfinished-mission check passes for the next mission straight away.
            CurrentMission = null;
            CurrentCampaign = null;
        }

        public void ShowCampaignGuideIfNeed(int id)  {
            if (NeedShowGuide(id))  {
                ShowCampaignGuide(id);
            }
        }

        private bool NeedShowGuide(int id) {
            // Guides go in increasing id, and the highest id shown is stored, so a lower or equal
            // id is never shown again.
            if (CampaignGuideShown >= id) {
                return false;
            }

            // Uses the lowest MinLevel among the campaigns; int.MaxValue when there are none, so
            // no guide shows.
            int minLevel = _settings.Campaigns.
                Where(x=>x!=null).
                Select(x => x.MinLevel).
                DefaultIfEmpty(Int32.MaxValue).
                Min();
            return _playerData.PlayerLevel >= minLevel;
        }

        private void ShowCampaignGuide(int id)  {
            // Only ids 1 and 2 open a popup, but any id is still recorded as shown.
            switch (id)
            {
                case 1: _popupManager.ShowCampaignGuidePopupB(); break;
                case 2: _popupManager.ShowCampaignGuidePopupC(); break;
            }
            CampaignGuideShown = id;
        }

        private int CampaignGuideShown
        {
            get { return PlayerPrefs.GetInt("CampaignGuideShown", 0); }
            // The stored value only ever rises; a lower value is ignored.
            set { if (value > CampaignGuideShown) PlayerPrefs.SetInt("CampaignGuideShown", value); }
        }

        private List<Campaign> GetCampaigns()
        {
            List<Campaign> campaigns = new List<Campaign>();
            foreach (CampaignSettings campaignSettings in _settings.Campaigns)
            {
                // Settings are assigned before injection, so each campaign's settings are in place
                // when Zenject fills its fields.
                var scriptableObject = ScriptableObject.CreateInstance<Campaign>();
                scriptableObject.SetSettings(campaignSettings);
                _instantiator.Inject(scriptableObject);
                campaigns.Add(scriptableObject);
            }

            return campaigns;
        }

        public ICollection<string> Groups
        {
            get { return _campaigns.Keys; }
        }

        public void ClearGroupHexes(string groupId)
        {
            foreach (var campaign in _campaigns[groupId])
            {
                campaign.ClearHexes();
            }
        }

        public Campaign GetPreviousCampaign(string groupId, string id)
        {
            // Gives the campaign before this one in the group, or the campaign itself when it is
            // first; an unknown id gives IndexOf -1, so null is returned.
            var thisCampaign = _campaigns[groupId].FirstOrDefault(x => x.Settings.Id == id);
            var index = _campaigns[groupId].IndexOf(thisCampaign);
            if (index > 0)
            {
                return _campaigns[groupId][index - 1];
            }

            return thisCampaign;
        }

        public Campaign GetCurrentCampaign(string groupId)
        {
            // The first campaign in group order whose progress is not completed; when all are
            // completed, the group's last campaign.
            var result = _campaigns[groupId].FirstOrDefault(x => !x.CampaignData.IsCompleted);
            if (result == null)
            {
                result = _campaigns[groupId].Last();
            }

            return result;
        }

        public void Initialize()
        {
            // A local config already exists, so the campaigns are built now; otherwise the build
            // waits for the server config event.
            if (_serverManager.UseLocalConfig)
            {
                InitializeCampaigns();
            }
            else
            {
                EventManager.Attach<ConfigApplied>(OnConfigApplied);
                EventManager.Attach<StartBattleEvent>(OnStartBattle);
            }
        }

        public void Dispose()
        {
            EventManager.Detach<ConfigApplied>(OnConfigApplied);
        }

        private void OnConfigApplied(ConfigApplied e)
        {
            InitializeCampaigns();
        }

        private void OnStartBattle(StartBattleEvent startBattleEvent)
        {
            if (startBattleEvent.IsCampaign)
            {
                var tracker = BehaviourSingleton<TrackerManager>.Instance;
                tracker.PrepareEvent(TrackEventName.TE_StartCampaignMission);
                tracker.AddEventAttribute("CampaingID", CurrentCampaign);
                tracker.AddEventAttribute("MissionID", CurrentMission);
                tracker.FlushPreparedEvent();
            }
        }

        private void InitializeCampaigns()
        {
            // Groups the new Campaign objects by GroupId, each group keeping the settings order.
            _campaigns = GetCampaigns().GroupBy(x => x.Settings.GroupId).ToDictionary(x => x.Key, y => y.ToList());
        }
    }
}
