/*
 * Pre-mission screen: on Start it loads the current campaign mission, shows the enemy ship, the
 * recommended level and the mission dialogue, and opens the doors. The fight button then sends one
 * StartBattleEvent pairing the enemy with the player's ship from the battle slot, while aborting
 * tells the campaign service and leaves for the player menu scene. The injected services must be
 * in place before Start runs.
 */
using System;
using Battle;
using Campaign.Settings;
using Data;
using UI;
using UI.Popup;
using UI.Reroll;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Utils.ReplayRecord;
using Zenject;

namespace Campaign.UI
{
    public class MissionPrepareMenu : MonoBehaviour
    {
        private bool _canStartBattle = true;

        [SerializeField]
        private PreBattleEnemyView _enemyView;
        
        [SerializeField]
        private Text _recommendedLevel;
        
        [SerializeField]
        private GameObject _loadingGraphic;

        [SerializeField]
        private Button _fightButton;

        [Inject]
        private readonly CampaignService _campaignService;
        
        [Inject]
        private readonly BattleManager _battleManager;
        
        [Inject]
        private readonly PopupManager _popupManager;
        
        [Inject]
        private readonly PlayerData _playerData;
        
        [Inject]
        private readonly Localizer _localizer;
        
        [Inject]
        private readonly Shipyard _shipyard;
        
        private OpponentData _playerOpponentData;
        private OpponentData _enemyData;

        private void Start()
        {
            // Both checks throw rather than show an empty screen: one when no mission is selected,
            // the other when no campaign contains it.
            if (_campaignService.CurrentMission == null)
            {
                throw new Exception("Mission not exists.");
            }

            CampaignMissionSettings missionSettings = _campaignService.GetCurrentMissionSettings();
            if (missionSettings == null)
            {
                throw new Exception($"Campaign with mission {_campaignService.CurrentMission} is not exists");
            }

            Init(_campaignService.GetOpponentData(missionSettings), missionSettings);

            ReplayRecordManager.Instance.Init();
        }

        private void Init(OpponentData enemyData, CampaignMissionSettings missionSettings)
        {
            _loadingGraphic.SetActive(false);

            int battleSlot = _battleManager.BattleSlot;
            _enemyData = enemyData;
            // The player ship comes from the shipyard slot the battle manager has selected, but
            // its module data is replaced by the player's own module data.
            _playerOpponentData = _shipyard.GetSlotData(battleSlot).GetOpponentData();
            _playerOpponentData.ModulesData = _playerData.ModulesData;
            // The recommended level is inserted into the localized template.
            _recommendedLevel.text = _localizer.Convert("%CAMPAIGN_RECOMMENDED_LEVEL%", missionSettings.RecommendedLevel);
            _enemyView.SetEnemy(enemyData, "%CAMPAIGN_ENEMY_SHIP%");
            _fightButton.interactable = true;
            
            Doors.Instance.Open();
            _popupManager.ShowDialogs(missionSettings.Phrases);
        }

        public void StartBattle()
        {
            // One-shot guard: the flag drops after the first call, so repeated clicks send no
            // second battle event.
            if (_canStartBattle)
            {
                EventManager.Send(new StartBattleEvent
                {
                    EnemyData = _enemyData,
                    PlayerData = _playerOpponentData,
                    IsCampaign = true
                });
            }

            _canStartBattle = false;
        }

        public void AbortMission()
        {
            // The fight button is disabled and the loading graphic shown before the service call
            // and the scene change, so no fight can be started from the button in the meantime.
            _fightButton.interactable = false;
            _loadingGraphic.SetActive(true);
            _campaignService.AbortMission();
            Doors.Instance.CloseAndChangeScene(SceneName.PlayerMenu);
        }
    }
}
