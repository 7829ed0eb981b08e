/*
 * Holds one campaign's settings and turns them into clickable hex views on a UI grid: connector,
 * mission and reward views are spawned, sorted, then refreshed from the player's saved progress
 * for this campaign. Mission and reward clicks share one half-second cooldown and must pass
 * availability checks. Accepted mission clicks go to the campaign service and then the battle
 * manager, and accepted reward clicks go to the campaign service. The hex views exist only after
 * InstantiateAll, so UpdateGrid has nothing to refresh before it. Settings can be written to and
 * read back from JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Campaigns.UI;
using Campaign.Data;
using Campaign.Settings;
using Data;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Campaign
{
    public class Campaign : ScriptableObject
    {
        /// <summary>
        /// Serialized settings for this campaign; the Settings property recreates an empty object
        /// if this ends up null.
        /// </summary>
        [SerializeField]
        private CampaignSettings _settings = new CampaignSettings();

        /// <summary>
        /// The injected services are filled by Zenject; CampaignService.GetCampaigns calls
        /// SetSettings before Inject on each new instance.
        /// </summary>
        [Inject] private readonly CampaignService _campaignService;
        [Inject] private readonly BattleManager _battleManager;
        [Inject] private readonly PopupManager _popupManager;
        [Inject] private readonly DiContainer _instantiator;
        [Inject] private readonly PlayerData _playerData;
        [Inject] private readonly Shipyard _shipyard;


        /// <summary>
        /// Unscaled time before which further clicks are ignored; mission and reward clicks both
        /// read and push it forward.
        /// </summary>
        private float _nextActionTime;

        public CampaignSettings Settings
        {
            // Lazily replaces a null settings object with an empty one, for example after
            // SetSettings(null), so callers never get null here.
            get { return _settings ?? (_settings = new CampaignSettings()); }
        }

        public bool IsAvailable
        {
            // Available once the player's level reaches the minimum: with MinLevel 5, level 5
            // passes and level 4 does not.
            get { return (_settings.MinLevel <= _playerData.PlayerLevel); }
        }

        private List<CampaignMissionSettings> MissionSettingsList
        {
            get { return Settings.Missions; }
        }

        private List<CampaignRewardSettings> RewardSettingsList
        {
            get { return Settings.Rewards; }
        }

        private List<CampaignConnectorSettings> ConnectorSettingsList
        {
            get { return Settings.Connectors; }
        }

        public CampaignData CampaignData
        {
            // Finds this campaign's progress entry in player data by matching Id, returning null
            // when the player has no such entry.
            get { return _playerData.Campaigns.FirstOrDefault(c => c.Id == Settings.Id); }
        }

        /// <summary>
        /// Every spawned view is kept here so ClearHexes can destroy it and UpdateGrid can refresh
        /// it.
        /// </summary>
        private List<AbstractCampaignActionButton> AllHexes { get; } = new List<AbstractCampaignActionButton>();

        public string SerializeToJson()
        {
            return JsonUtility.ToJson(Settings, true);
        }

        public void DeserializeFromJson(string json)
        {
            // Overwrites the fields of the existing Settings object in place instead of assigning
            // a new one.
            JsonUtility.FromJsonOverwrite(json, Settings);
        }

        public void SetSettings(CampaignSettings settings)
        {
            _settings = settings;
        }

        private SimpleHex InstantiateHex(RectTransform grid, GameObject prefab)
        {
            // Zenject instantiates the prefab with injection and returns its SimpleHex component,
            // which is then parented to the grid.
            SimpleHex result = _instantiator.InstantiatePrefabForComponent<SimpleHex>(prefab);
            result.SetGrid(grid);
            return result;
        }

        public void InstantiateAll(RectTransform grid, GameObject hexPrefab, GameObject missionHexPrefab, GameObject connectorPrefab, GameObject connectorLockPrefab, GameObject cornerPrefab, GameObject cornerLockPrefab, bool updateGrid = true)
        {
            // Earlier views are destroyed first, so calling this again rebuilds the grid instead
            // of stacking duplicates.
            ClearHexes();
            
            foreach (var connector in ConnectorSettingsList)
            {
                // Picks one of four prefabs: a straight piece or a corner piece, each in a locked
                // or an unlocked form.
                var prefab = connector.IsStraight ? (connector.WithLock ? connectorLockPrefab : connectorPrefab) : (connector.WithLock ? cornerLockPrefab : cornerPrefab);
                var hex = InstantiateHex(grid, prefab);
                var mono = _instantiator.InstantiateComponent<CampaignConnectorView>(hex.gameObject);
                mono.Init(this, connector);
                AllHexes.Add(mono);
            }

            // Missions are labelled 1, 2, 3 and so on in their settings order; connectors and
            // rewards get no label.
            int i = 1;
            foreach (var setting in MissionSettingsList)
            {
                var hex = InstantiateHex(grid, missionHexPrefab);
                var mono = _instantiator.InstantiateComponent<CampaignMissionButton>(hex.gameObject);
                mono.Init(this, setting);
                mono.MissionClicked += OnMissionClick;
                mono.Text = i.ToString();
                i++;
                AllHexes.Add(mono);
            }

            foreach (var setting in RewardSettingsList)
            {
                var hex = InstantiateHex(grid, hexPrefab);
                var mono = _instantiator.InstantiateComponent<CampaignRewardButton>(hex.gameObject);
                mono.Init(this, setting);
                mono.RewardClicked += OnRewardClick;
                AllHexes.Add(mono);
            }

            // The comparer sets the view order after all three kinds are added, so the list's
            // order does not follow the order of creation.
            AllHexes.Sort(new AbstractCampaignActionButton.CampaignActionButtonComparer());

            // Passing false leaves the views without progress data until the caller runs
            // UpdateGrid.
            if (updateGrid)
            {
                UpdateGrid();
            }
        }

        public void ClearHexes()
        {
            foreach (var hex in AllHexes)
            {
                // Unity's null check also catches views whose objects were already destroyed
                // elsewhere.
                if (hex != null)
                {
                    Destroy(hex.gameObject);
                }
            }
            AllHexes.Clear();
        }

        private bool CheckClick()
        {
            // A click at 10.0 s is accepted and sets the cooldown end to 10.5 s, a click at 10.3 s
            // is rejected, and one at 10.6 s is accepted again.
            if (Time.unscaledTime > _nextActionTime)
            {
                _nextActionTime = Time.unscaledTime + 0.5f;
                return true;
            }

            return false;
        }

        private void OnMissionClick(CampaignMissionButton mono)
        {
            var setting = mono.Settings;

            // Ignores the click when the settings are missing, the campaign or the button is
            // locked, or this mission is already the current one.
            if (setting == null || !IsAvailable || !mono.IsAvailable ||
                _campaignService.CurrentMission == setting.Id)
                return;

            // The cooldown is checked only after availability, so clicks rejected above do not use
            // it up.
            if (!CheckClick())
                return;

            // A needed repair is reported before the ship's readiness is checked, so only one
            // popup appears.
            if (_shipyard.IsRepairRequired())
            {
                _popupManager.ShowNeedToRepairPopup();
                return;
            }

            Shipyard.SlotReadyStatus readyStatus = _shipyard.CurrentShipReadyStatus;
            if (readyStatus == Shipyard.SlotReadyStatus.NotReady)
            {
                _popupManager.ShowWarningPopup(string.Empty, "%CM_IF_NOT_READY%", "OK");
                return;
            }

            if (readyStatus == Shipyard.SlotReadyStatus.SlotIsEmpty)
            {
                _popupManager.ShowWarningPopup(string.Empty, "%CM_IF_NO_SHIP%", "OK");
                return;
            }

            // The service records the current mission before the battle starts; StartMission
            // throws if an earlier mission was not ended or the previous mission in order is not
            // complete.
            _campaignService.StartMission(_settings.Id, setting.Id);

            _battleManager.GoToBattleMission(_shipyard.CurrentActiveSlot);
        }

        private void OnRewardClick(CampaignRewardButton mono)
        {
            var settings = mono.Settings;
            if (settings == null || !IsAvailable || !mono.IsAvailable)
                return;

            if (!CheckClick())
                return;

            // The callback runs after the server result has been applied to player data, so
            // completion checks and the grid refresh see the claimed reward.
            _campaignService.TakeReward(Settings.Id, settings, () =>
            {
                CheckCompletion();
                UpdateGrid();
                var setting = mono.Settings;
                _popupManager.QueueRewardPopup(setting.HardCurrency, setting.SoftCurrency, setting.Experience,
                    setting.ModuleName);
            });
        }

        private void CheckCompletion()
        {
            // Announces a change for the campaign's group once its progress is marked completed.
            if (CampaignData.IsCompleted)
            {
                EventManager.Send(new CampaignGroupChanged(Settings.GroupId));
            }
        }

        public void UpdateGrid()
        {
            // Progress is looked up once and its Actions list is passed to every view.
            CampaignData campaignData = CampaignData;

            foreach (var hex in AllHexes)
            {
                hex.FetchData(campaignData.Actions);
            }
        }
    }
}
