/*
 * Drives the main player menu: Awake collects the child IPlayerMenuTab objects, keyed by type, and
 * Switch shows the matching tab and hides the rest. Switch is called by the tab buttons, by the
 * PlayerMenuTabRequested event and by Start. Start summarises retention battles in a popup, waits
 * a frame, then opens the campaign tab if a campaign was played last and the shipyard otherwise.
 * First-time-flow data and callbacks decide which menu buttons can be pressed, and shipyard tab
 * events slide the menu bar in or out. Escape steps back from other tabs to the shipyard yard
 * before it quits, except during the first-time flow, where it quits at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using Campaign;
using Utils;
using UI.Popup;

namespace UI
{
    public class PlayerMenu : MonoBehaviour, IEscapeHandler
    {
        [SerializeField] private GameObject m_menuBar = null;
        [SerializeField] private RectTransform m_mainBarTransform = null;
        [SerializeField] private Button m_shipyardButton = null;
        [SerializeField] private Button m_ffaButton = null;
        [SerializeField] private Button m_techTreeButton = null;
        [SerializeField] private Button _campaignsButton = null;
        [SerializeField] private Button m_socialButton = null;
        [SerializeField] private Button m_optionsButton = null;
        [SerializeField] private Button _shopButton = null;
        [SerializeField] private ShipyardTabControl _shipyardTabControl = null;

        [Inject] private readonly Campaign.CampaignService _campaignService = null;
        [Inject] private readonly FirstTimeFlow _firstTimeFlow = null;
        [Inject] private readonly ServerManager _serverManager = null;
        [Inject] private readonly PopupManager _popupManager = null;
        [Inject] private readonly ShipyardUI _shipyardUi;
        [Inject] private readonly Data.PlayerData _playerData;
        private Dictionary<PlayerMenuTabType, IPlayerMenuTab> _tabs;
        private FlowData FlowData => _firstTimeFlow.data;
        public PlayerMenuTabType CurrentTab { get; private set; } = PlayerMenuTabType.Shipyard;

        public event Action<PlayerMenuTabType> TabChanged = a => { };

        private void Awake()
        {
            // Inactive children are included (the true argument), so tabs that start hidden are
            // still registered; ToDictionary throws if two tabs report the same Type.
            _tabs = GetComponentsInChildren<IPlayerMenuTab>(true).ToDictionary(x => x.Type, y => y);
            // Each subscription made here is removed in OnDestroy, in the same order.
            EventManager.Attach<ShipyardTabActivated>(OnShipyardTabActivated);
            EventManager.Attach<PlayerMenuTabRequested>(OnTabRequested);
            _firstTimeFlow.Tech1TechUnlock += OnTech1TechUnlocked;
            _firstTimeFlow.Build2YardEnter += OnBuild2YardEntered;
        }

        /// <summary>
        /// Runs as a coroutine so that the first tab is chosen one frame after the retention popup
        /// is requested.
        /// </summary>
        private IEnumerator Start()
        {
            SetupButtons();
            int win = 0;
            int lose = 0;
            long credits = 0;

            // Tallies wins, losses and reward money over all retention battles; results true,
            // false, true with rewards 100, 50 and 20 give win 2, lose 1 and credits 170.
            foreach (RetentionBattleData rb in _serverManager.RetentionBattles)
            {
                if (rb.result)
                {
                    win++;
                }
                else
                {
                    lose++;
                }

                credits += rb.rewardMoney;
            }

            // The popup appears only if at least one retention battle was returned.
            if (win > 0 || lose > 0)
            {
                _popupManager.ShowRetentionPopup(win, lose, credits);
            }

            yield return null;

            if (_campaignService.LastPlayedCampaign == null)
            {
                GoToShipyard();
            }
            else
            {
                Switch(PlayerMenuTabType.Campaign);
            }
        }

        private void OnDestroy()
        {
            EventManager.Detach<ShipyardTabActivated>(OnShipyardTabActivated);
            EventManager.Detach<PlayerMenuTabRequested>(OnTabRequested);
            _firstTimeFlow.Tech1TechUnlock -= OnTech1TechUnlocked;
            _firstTimeFlow.Build2YardEnter -= OnBuild2YardEntered;
        }

        private void OnShipyardTabActivated(ShipyardTabActivated e)
        {
            if (e.Type.EqualsAnyOf(ShipyardTabType.Yard, ShipyardTabType.BattleSelection, ShipyardTabType.None))
            {
                ShowMenuBar();
            }
            else
            {
                HideMenuBar();
            }
        }

        private void OnTabRequested(PlayerMenuTabRequested e)
        {
            Switch(e.Type);
        }

        /// <summary>
        /// Every branch returns true, so escape is always reported as handled. It goes back one
        /// level at a time: from another tab to the shipyard, from another shipyard tab to the
        /// yard, and only from the yard does it quit.
        /// </summary>
        public bool OnEscapePressed()
        {
            if (_firstTimeFlow.IsCompleted() == false)
            {
                AppManager.Quit();
                return true;
            }

            if (CurrentTab != PlayerMenuTabType.Shipyard)
            {
                Switch(PlayerMenuTabType.Shipyard);
                return true;
            }

            if (_shipyardTabControl.Current != ShipyardTabType.Yard)
            {
                _shipyardTabControl.SwitchTab(ShipyardTabType.Yard);
                return true;
            }
            
            AppManager.Quit();
            return true;
        }

        /// <summary>
        /// Timers are fetched again only on resume (pauseStatus false), and not while a login or
        /// logout is in progress.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus == true || _serverManager.IsLoginInProgress || _serverManager.IsLogoutInProgress)
            {
                return;
            }

            _serverManager.FetchTimers();
        }

        private void SetupButtons()
        {
            // While the first-time flow locks the main menu, every button is disabled except the
            // tech tree button, which follows its own flag; OnTech1TechUnlocked later turns the
            // shipyard button back on.
            if (FlowData.isMainMenuInteractable == false)
            {
                m_shipyardButton.interactable = false;
                m_socialButton.interactable = false;
                m_optionsButton.interactable = false;
                m_ffaButton.interactable = false;
                _campaignsButton.interactable = false;
                _shopButton.interactable = false;
                m_techTreeButton.interactable = FlowData.isTechTreeButtonInteractable;
            }

            if (FlowData.isMainMenuVisible == false)
            {
                m_menuBar.SetActive(false);
            }
        }

        public void GoToShipyard()
        {
            Switch(PlayerMenuTabType.Shipyard);
        }

        [UsedImplicitly]
        public void GoToShop()
        {
            _popupManager.ShowShop();
            TrackerManager.Instance.SendEvent(TrackEventName.TE_ShopOpenButton);
        }

        private void HideMenuBar()
        {
            // Moves the bar to y 300 over 0.5 seconds; ShowMenuBar moves it back to y -80 with the
            // same duration and easing.
            m_mainBarTransform.DOAnchorPos(new Vector2(0, 300), 0.5f).SetEase(Ease.InOutSine).Play();
        }

        private void ShowMenuBar()
        {
            m_mainBarTransform.DOAnchorPos(new Vector2(0, -80), 0.5f).SetEase(Ease.InOutSine).Play();
        }

        /// <summary>
        /// First-time-flow step: the shipyard button becomes usable and the tech tree button is
        /// locked.
        /// </summary>
        private void OnTech1TechUnlocked()
        {
            m_shipyardButton.interactable = true;
            m_techTreeButton.interactable = false;
        }

        private void OnBuild2YardEntered()
        {
            m_shipyardButton.interactable = false;
        }

        /// <summary>
        /// newTabFlag may combine several flags. The chosen tab is the first registered type whose
        /// bits all lie inside the request, so with Shipyard and Tech registered a request of Tech
        /// picks Tech; when several match, the order of the dictionary keys decides, and when none
        /// match Shipyard is used.
        /// </summary>
        public void Switch(PlayerMenuTabType newTabFlag)
        {
            PlayerMenuTabType newTab = _tabs.Keys.Where(x => (x & newTabFlag) == x)
                .DefaultIfEmpty(PlayerMenuTabType.Shipyard)
                .First();

            // Only a real change toggles tabs, raises TabChanged and sets the shipyard tab control
            // to None. Asking again for the current Shipyard tab returns it to the yard if the
            // shipyard UI is showing another tab.
            if (newTab != CurrentTab)
            {
                CurrentTab = newTab;

                // From player level 3 on, leaving a tab also ends the purchase-slot highlight if
                // the flow still has it set.
                if (_playerData.PlayerLevel >= 3)
                {
                    if (FlowData.highlightSlotPurchase)
                    {
                        FTFHighlighter.Instance.StopHighlight();
                    }
                }

                foreach (var x in _tabs.Values)
                {
                    x.SetActive(x.Type == newTab);
                }

                TabChanged?.Invoke(newTab);

                // This tests the requested flag, not the resolved tab, so a combined flag that
                // only includes Tech does not run the tech tree hooks.
                if (newTabFlag == PlayerMenuTabType.Tech)
                {
                    var highlight = FlowData.highlight;
                    if (highlight == "techtree")
                    {
                        FTFHighlighter.Instance.StopHighlight();
                    }

                    FlowData.OnEnterTechTree?.Invoke();
                }

                _shipyardTabControl.SwitchTab(ShipyardTabType.None);
            }
            else if (newTab == PlayerMenuTabType.Shipyard && _shipyardUi.CurrentTab != ShipyardTabType.Yard)
            {
                _shipyardTabControl.SwitchTab(ShipyardTabType.Yard);
            }
        }

        /// <summary>
        /// Explicit interface member that passes on Unity's own isActiveAndEnabled.
        /// </summary>
        bool IEscapeHandler.isActiveAndEnabled => this.isActiveAndEnabled;
    }
}
