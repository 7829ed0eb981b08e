/*
 * Runs the campaign screen. It builds one CampaignGroupPanel per campaign group side by side in a
 * horizontal layout and pages between them by sliding the content. Awake creates the sectors.
 * Start measures the page width after forcing a layout rebuild, then selects the group of the last
 * played campaign, or the first group. Select updates the sector title, summary panel, arrow
 * buttons, page bubbles and background parallax, then tweens the content to that page. OnEnable
 * refreshes the ship name and summary each time the menu is shown.
 */
using Campaign;
using Data;
using JetBrains.Annotations;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UI;
using UI.Controls;
using UI.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace Campaigns.UI
{
    public class CampaignsMenu : MonoBehaviour
    {
        [SerializeField]
        private CampaignSummaryPanel _campaignSummaryPanel;

        [SerializeField]
        private GameObject _campaignSectorPrefab;

        [SerializeField]
        private ScrollRectsSynchronizer _backgroundParallax;

        [SerializeField]
        private PageBubbles _pageBubbles;

        [SerializeField]
        private RectTransform _sectorsView;

        [SerializeField]
        private RectTransform _sectorsContent;
        
        [SerializeField]
        private Text _campaignSector;
        
        [SerializeField]
        private Text _currentShipName;

        [SerializeField]
        private Button _prevButton;
        
        [SerializeField]
        private Button _nextButton;
        
        [Inject]
        private readonly BlueprintDatabase _blueprintDatabase;

        [Inject]
        private readonly CampaignService _campaignService;

        [Inject]
        private readonly IInstantiator _instantiator;

        [Inject]
        private readonly PlayerMenu _playerMenu;

        [Inject]
        private readonly Localizer _localizer;

        [Inject]
        private readonly Shipyard _shipyard;

        /// <summary>
        /// Built in the same order as _groups, so one index addresses both lists.
        /// </summary>
        private List<CampaignGroupPanel> _sectors;
        private List<string> _groups;
        private int _currentIndex;

        /// <summary>
        /// Width of one page plus the layout spacing, measured in Start.
        /// </summary>
        private float _sectorsDistance;
        /// <summary>
        /// Content position of page 0; every other page is offset from it.
        /// </summary>
        private Vector2 _initialPos;
        private HorizontalLayoutGroup _sectorsLayout;

        private void Awake()
        {
            _sectorsLayout = _sectorsContent.GetComponent<HorizontalLayoutGroup>();
            
            // A group-changed event jumps the menu to that group's page. The listener is detached
            // in OnDestroy.
            EventManager.Attach<CampaignGroupChanged>(OnCampaignGroupChanged);

            // Sectors are built in Awake, so _groups exists before OnEnable and Start use it.
            InitSectors();

            _nextButton.onClick.AddListener(Next);
            _prevButton.onClick.AddListener(Prev);
        }

        private void Start()
        {
            // Forces the layout to finish first, so the widths measured next are final.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
            // For example, a 1080-wide view with 40 spacing gives 1120 per page.
            _sectorsDistance = _sectorsView.rect.width + _sectorsLayout.spacing;
            _initialPos = new Vector2(_sectorsContent.anchoredPosition.x, 0);

            var index = 0;
            if (_campaignService.LastPlayedCampaign != null)
            {
                var campaign = _campaignService.GetCampaignSettings(_campaignService.LastPlayedCampaign);
                // Opens on the page that holds the last played campaign. The reset afterwards
                // means this only happens once.
                index = _groups.IndexOf(campaign.GroupId);
                _campaignService.ResetLastPlayedCampaign();
            }

            Select(index);
            _campaignService.ShowCampaignGuideIfNeed(2);
        }
        
        private void OnEnable()
        {
            UpdateShipInfo();
            UpdateInfoPanel();           
            // Sends a tracking event every time the menu is enabled.
            BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_OpenCampaignMission);
        }
        
        private void OnDestroy()
        {
            EventManager.Detach<CampaignGroupChanged>(OnCampaignGroupChanged);
        }

        private void UpdateShipInfo()
        {
            // Null when there is no current slot or the slot has no build, in which case the
            // empty-slot text is shown.
            var currentShipBuildData = _shipyard.CurrentSlotData?.CurrentBuildData;
            if (currentShipBuildData == null)
            { 
                _currentShipName.text = _localizer.Convert("%SLOT_EMPTY%");
                return;
            }
            
            var blueprint = _blueprintDatabase.GetBlueprint(currentShipBuildData.Main.Blueprint);
            _currentShipName.text =  blueprint.GetLocalizedFullName(" ");
        }

        private void OnCampaignGroupChanged(CampaignGroupChanged e)
        {
            Select(_groups.IndexOf(e.GroupId));
        }

        private void InitSectors()
        {
            _groups = _campaignService.Groups.ToList();
            _sectors = new List<CampaignGroupPanel>();
            foreach (var s in _groups)
            {
                // Instantiated through Zenject so that the panel's [Inject] fields are filled.
                var sector = _instantiator.InstantiatePrefabForComponent<CampaignGroupPanel>(_campaignSectorPrefab);
                var layoutElement = sector.GetComponent<LayoutElement>();
                
                var r = _sectorsView.rect;
                // Each page takes the viewport's size, so exactly one sector fills the view.
                layoutElement.preferredWidth = r.width;
                layoutElement.preferredHeight = r.height;
                
                sector.Init(s);
                var sectorTransform = sector.GetComponent<RectTransform>();
                sectorTransform.SetParent(_sectorsContent);
                // Resets the scale after reparenting, so the page is not scaled by its new parent.
                sectorTransform.localScale = Vector3.one;

                _sectors.Add(sector);
            }
            
            _pageBubbles.SetBubbleCount(_sectors.Count);
        }

        private void Select(int i)
        {
            _currentIndex = i;
            UpdatePlate();
            UpdateButtons();
            UpdateInfoPanel();

            // The background parallax follows the scroll rect of the selected sector.
            var scrollRect = _sectors[i].GetComponentInChildren<ScrollRect>();
            _backgroundParallax.SetMainScrollRect(scrollRect);
            _pageBubbles.SetActive(i);

            DOTween.Kill(_sectorsContent);
            // For example, with i = 2 and 1120 per page, the content moves to 2240 left of its
            // initial position over 0.75 seconds.
            _sectorsContent.DOAnchorPos(Vector2.left * _sectorsDistance * i + _initialPos, 0.75f).
                SetEase(Ease.InOutSine).Play();
        }

        private void UpdateButtons()
        {
            // Next is clickable only when a later page exists, and Prev only when an earlier one
            // does.
            _nextButton.interactable = _currentIndex + 1 < _groups.Count;
            _prevButton.interactable = _currentIndex > 0;
        }

        private void UpdatePlate()
        {
            var campaign = _campaignService.GetCurrentCampaign(_groups[_currentIndex]);
            _campaignSector.text = _localizer.Convert(campaign.Settings.SectorId);
            _campaignSummaryPanel.SetCampaignSettings(campaign.Settings);
        }

        private void UpdateInfoPanel()
        {
            var campaign = _campaignService.GetCurrentCampaign(_groups[_currentIndex]);
            _campaignSummaryPanel.SetCampaignSettings(campaign.Settings);
        }

        private void Next()
        {
            // Stops at the last page even if Next is called directly.
            if (_currentIndex + 1 >= _groups.Count)
            {
                return;
            }

            Select(_currentIndex + 1);
        }

        private void Prev()
        {
            if (_currentIndex <= 0)
            {
                return;
            }

            Select(_currentIndex - 1);
        }


        /// <summary>
        /// The attribute tells JetBrains code analysis not to report this method as unused. The
        /// method hands navigation to the player menu's shipyard screen.
        /// </summary>
        [UsedImplicitly]
        public void GoBackToYard()
        {
            _playerMenu.GoToShipyard();
        }

    }
}
