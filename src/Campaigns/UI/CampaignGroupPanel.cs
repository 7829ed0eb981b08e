/*
 * Builds one sector page of the campaign map. Given a group id, it fetches the group's current
 * campaign, calls ClearGroupHexes, instantiates the hexes into the grid and stretches the grid
 * down to the lowest hex. A lock overlay covers the page when the campaign is completed or not yet
 * available. The level lock is lifted by rebuilding once a player level change makes the campaign
 * available. Group-changed and refresh events also rebuild through Init.
 */
using System.Collections.Generic;
using System.Linq;
using Campaign;
using Campaign.Settings;
using DG.Tweening;
using Extensions;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;
using Data;

namespace Campaigns.UI
{
    public class CampaignGroupPanel : MonoBehaviour
    {
        /// <summary>
        /// Extra height added below the lowest hex when the grid is sized.
        /// </summary>
        [SerializeField] private float _bottomOffset = 192f;
        
        [SerializeField]
        private RectTransform _grid;     
        
        [SerializeField]
        private GameObject _hexPrefab;
        
        [SerializeField]
        private GameObject _missionHexPrefab;
        
        [SerializeField]
        private GameObject _hexConnectorPrefab;

        [SerializeField]
        private GameObject _hexConnectorLockPrefab;   
        
        [SerializeField]
        private GameObject _hexCornerPrefab;

        [SerializeField]
        private GameObject _hexCornerLockPrefab;

        [SerializeField]
        private GameObject _lock;
        
        [SerializeField]
        private Text _lockText;
        
        [Inject]
        private PlayerData _playerData;

        [Inject]
        private CampaignService _campaignService;

        [Inject]
        private PopupManager _popupManager;

        [Inject]
        private Localizer _localizer;
        
        private Campaign.Campaign _campaignObject;
        private List<CampaignHexSettings> _campaignHexSettings;
        private bool _lockedByLevel;
        private string _groupId;

        private void Start()
        {
            // Subscriptions made here are released in OnDestroy.
            EventManager.Attach<CampaignGroupChanged>(OnCampaignGroupChanged);
            EventManager.Attach<RefreshCampaignsRequested>(Refresh);

            _playerData.PlayerLevelChanged += PlayerLevelChanged;
        }

        private void OnDestroy()
        {
            EventManager.Detach<CampaignGroupChanged>(OnCampaignGroupChanged);
            EventManager.Detach<RefreshCampaignsRequested>(Refresh);
            
            _playerData.PlayerLevelChanged -= PlayerLevelChanged;
        }
        
        private void Refresh(RefreshCampaignsRequested e)
        {
            // A refresh that arrives before Init has set a group does nothing.
            if (_groupId.IsNullOrEmpty())
            {
                return;
            }
            
            Init(_groupId);
        }

        private void OnCampaignGroupChanged(CampaignGroupChanged e)
        {
            // Only events for this panel's own group trigger a rebuild.
            if (e.GroupId == _groupId)
            {
                Init(e.GroupId);
            }
        }

        public void Init(string groupId)
        {
            _groupId = groupId;
            // Reset so that a panel that was locked by level before is not still flagged after a
            // rebuild.
            _lockedByLevel = false;
            _campaignObject = _campaignService.GetCurrentCampaign(_groupId);
            _campaignService.ClearGroupHexes(_campaignObject.Settings.GroupId);

            // A completed campaign skips building hexes and shows the sector-clear lock. The grid
            // keeps its previous size.
            if (_campaignObject.CampaignData.IsCompleted)
            {
                LockCompleted();
                return;
            }
            
            // Sorts rows in descending order and then columns in ascending order. The last entry
            // therefore has the smallest Row, and the largest Column among ties, and the resize
            // below treats it as the bottom hex.
            _campaignHexSettings = _campaignObject.Settings.GetHexSettings().
                OrderByDescending(x => x.Row).
                ThenBy(x => x.Column).ToList();
            _campaignObject.InstantiateAll(
                _grid,
                _hexPrefab,
                _missionHexPrefab,
                _hexConnectorPrefab,
                _hexConnectorLockPrefab,
                _hexCornerPrefab,
                _hexCornerLockPrefab);

            // resize hexagon grid to fit all hexagon
            if (_campaignHexSettings.Count > 0)
            {
                var lastItem = _campaignHexSettings.Last();
                var coord = new HexCoord(lastItem.Column, lastItem.Row);
                // The height is the hex's vertical distance from the centre, plus one hex size for
                // the hex itself, plus the bottom offset.
                var distanceFromCenterToBottom =
                    Mathf.Abs(coord.Position().y * SimpleHex.Size) + SimpleHex.Size + _bottomOffset;
                // Rounds to quarter units. For example, 1000.3 becomes 4001.2, then 4001, then
                // 1000.25.
                distanceFromCenterToBottom = Mathf.RoundToInt(distanceFromCenterToBottom * 4) / 4f;
                var size = _grid.sizeDelta;
                size.y = distanceFromCenterToBottom;
                _grid.sizeDelta = size;
            }
            
            if (_campaignObject.IsAvailable)
            {
                _lock.SetActive(false);
            }
            else
            {
                LockByLevel();
            }
        }

        private void PlayerLevelChanged()
        {
            // Rebuilds only when the lock came from the player level and the campaign has since
            // become available.
            if (_lockedByLevel && _campaignObject != null && _campaignObject.IsAvailable)
            {
                Init(_groupId);
            }
        }

        private void LockCompleted()
        {
            _lockText.text = _localizer.Convert("%SECTOR_CLEAR%");
            _lock.SetActive(true); 
        }
        
        private void LockByLevel()
        {
            // The campaign's MinLevel is passed into the localized message.
            _lockText.text = _localizer.Convert("%CAMPAIGN_UNAVAILABLE%", _campaignObject.Settings.MinLevel);
            _lock.SetActive(true); 
            // This flag lets PlayerLevelChanged know it should check again.
            _lockedByLevel = true;
        }
    }
}
