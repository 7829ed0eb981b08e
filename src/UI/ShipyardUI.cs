/*
 * Runs the shipyard screen. It fills up to ten slots either with the player's saved ships or with
 * preview ships from a buy list, lays them out left to right in world space, and points the build
 * camera at one slot at a time. UpdateShips destroys and refills the slots. PositionShips then
 * fills three parallel per-slot lists (ship positions, camera positions, camera sizes) and hands
 * them to the camera controller. ShowSlot reads those lists and updates the arrows, info panel,
 * unlock controls and first-time-flow hooks for the chosen slot. The current tab also decides
 * which bounds rect the ships are fitted into. Two small button components at the end toggle or
 * route other menu screens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Battle;
using Data;
using DG.Tweening;
using Extensions;
using JetBrains.Annotations;
using Services;
using ShipBuilding;
using ShipBuilding.Modules;
using UI.Buttons;
using UI.Controls;
using UI.Popup;
using UI.ShipInfo;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;
using Color = UnityEngine.Color;
using Events;
using Object = UnityEngine.Object;

namespace UI
{
    public class ShipyardUI : NonPersistentSingleton<ShipyardUI>, IEscapeHandler, IPlayerMenuTab
    {
        /// <summary>
        /// Handled once by OnShowShipGrid, which detaches itself after showing the current slot's
        /// grid. ShowSlot only subscribes to it while _showShipGridAtStop is set.
        /// </summary>
        public class ShowShipGridEvent : EventManager.IEvent{}

		[SerializeField]
		Button m_yardLeftButton;

		[SerializeField]
		Button m_yardRightButton;

		[SerializeField]
		Button m_buyLeftButton;

		[SerializeField]
		Button m_buyRightButton;

		[SerializeField]
		UI.ShipInfo.ShipInfoPanel m_shipInfoPanel;

		[SerializeField]
		Button m_editButton;

		[SerializeField]
		GameObject m_emptySlotPrefab;

		[SerializeField]
		Button m_unlockSlotButton;

		[SerializeField]
		GameObject m_unlockSlotLockPrefab;

		[SerializeField]
		Text m_unlockCostText;

		[SerializeField]
		GameObject m_techNotificiationSprite;

		[SerializeField]
		GameObject m_shipNotificationSprite;

		[SerializeField]
		Button m_modButton;

		[SerializeField]
		PageBubbles _pageBubbles;

		[SerializeField] private BuildUi _buildUi;
		[SerializeField] private ModUI _modUi;
		[SerializeField] private BuyUI _buyUI;

		/// <summary>
		/// Gap in grid units between a main ship and its support in the same slot. It is also added
		/// to the pair's combined width when sizing the camera.
		/// </summary>
		private const float SupportShipPadding = 0.5f;
		/// <summary>
		/// Space added after each filled slot before the next slot's x position. Empty slots use a
		/// fixed 60 instead.
		/// </summary>
		private const float ShipSlotPadding = 50f;
		
		/// <summary>
		/// Static, so it outlives this instance. ShowSlot writes it only while on the Yard tab, and
		/// ShowYardUi returns to it.
		/// </summary>
		private static int _lastSlot;
		/// <summary>
		/// Lock marker placed on the first locked slot. UpdateShips destroys it, and PositionShips
		/// recreates and moves it.
		/// </summary>
		private GameObject _unlockSlotLock;
		/// <summary>
		/// These three lists are indexed by slot and rebuilt together by PositionShips, so their
		/// counts match. The getters below bounds-check the camera lists before reading them.
		/// </summary>
		private readonly List<Vector3> _shipPositions = new List<Vector3>();
        private readonly List<float> _cameraSizes = new List<float>();
        private readonly List<Vector3> _cameraPositions= new List<Vector3>();
        /// <summary>
        /// Always ten entries, created in Awake. A slot's index in this list is the index passed to
        /// its constructor.
        /// </summary>
        private readonly List<Slot> _slots = new List<Slot>(10);
		/// <summary>
		/// Set when entering Build, Mods or Buy and cleared by ShowYardUi. While set, ShowSlot arms
		/// the one-shot grid handler.
		/// </summary>
		private bool _showShipGridAtStop;

        /// <summary>
        /// Subscriptions go straight to the build UI's event; this class adds no handling of its
        /// own.
        /// </summary>
        public event Action<Ship> ShipForEditShown
        {
	        add => _buildUi.ShipForEditShown += value;
	        remove => _buildUi.ShipForEditShown -= value;
        }

		public PlayerMenuTabType Type => PlayerMenuTabType.Shipyard;

		public ShipyardTabType CurrentTab
		{
			get => _shipyardTabControl.Current;
			set => _shipyardTabControl.SwitchTab(value);
		}

		/// <summary>
		/// Open slots plus one locked slot to preview, capped at ten. For example, 3 open gives 4
		/// visible, while 10 open gives 11, clamped to 10.
		/// </summary>
		private int VisibleSlotCount => Mathf.Min(_shipyard.SlotsOpen + 1, 10);

		public void ResetCurrentShownSlot()
        {
            CurrentSlotIndex = 0;
            ShowSlot(CurrentSlotIndex);
		}

		/// <summary>
		/// Deactivating frees the ship objects. Reactivating triggers OnEnable, which rebuilds them
		/// a frame later through GoBackToYard.
		/// </summary>
		public void SetActive(bool isActive)
		{
			gameObject.SetActive(isActive);
            if (!isActive)
			{
				DestroyShips();
			}
		}

		[SerializeField]
		ShipyardTabControl _shipyardTabControl;

		[SerializeField, FormerlySerializedAs("_sellShipButton")]
		SellShipButton _buyShipButton;

		[SerializeField]
		RectTransform _yardBounds;

		[SerializeField]
		RectTransform _buyBounds;

		[Inject] private BuildCameraController _buildCameraController;
		[Inject] private AdvertisingManager _advertisingManager;
		[Inject] private ShipTrialService _shipTrialService;
		[Inject] private ModuleUIHandler _moduleUiHandler;
		[Inject] private Campaign.CampaignService _campaignService;
		[Inject] private ExchangeService _exchangeService;
		[Inject] private BattleManager _battleManager;
		[Inject] private FirstTimeFlow _firstTimeFlow;
		[Inject] private ServerManager _serverManager;
		[Inject] private PopupManager _popupManager;
		[Inject] private ShipService _shipService;
		[Inject] private BuildCamera _buildCamera;
		[Inject] private PlayerData _playerData;
		[Inject] private PlayerMenu _playerMenu;
		[Inject] private Localizer _localizer;
		[Inject] private Shipyard _shipyard;
		[Inject] private IInstantiator _instantiator;

		/// <summary>
		/// Defers GoBackToYard by one frame through the coroutine at the end of the class.
		/// </summary>
		private void OnEnable() =>
			StartCoroutine(GoBackToYardNextFrame());

		/// <summary>
		/// Creates the ten Slot objects through the injector, passing each its index, before the
		/// base singleton setup runs.
		/// </summary>
		protected override void Awake()
		{
			_slots.Clear();
			_slots.AddRange(
				Enumerable.Range(0, 10).Select(
					slot => _instantiator.Instantiate<Slot>(new object[] { slot })));

			base.Awake();
			m_modButton.onClick.AddListener(ShowModUi);
		}

		/// <summary>
		/// The two event subscriptions made here are removed in OnDestroy.
		/// </summary>
		private void Start()
		{
			EventManager.Attach<TimersLoadedEvent>(OnTimersLoaded);
			EventManager.Attach<ShipyardTabActivated>(OnTabChanged);

			_advertisingManager.PrepareRewardedVideo();

			// Показываем подсказки в кампаниях если пользователь уже прошел полетную программу
			if (_firstTimeFlow.IsCompleted())
				_campaignService.ShowCampaignGuideIfNeed(CampaignType.A);
		}

		private void OnDestroy()
		{
			EventManager.Detach<TimersLoadedEvent>(OnTimersLoaded);
			EventManager.Detach<ShipyardTabActivated>(OnTabChanged);
		}

		/// <summary>
		/// Forwards to every slot. The except ship is passed through so each slot can skip it.
		/// </summary>
		internal void SetShipsActive(bool isActive, Ship except = null)
		{
			for(int i = 0; i < _slots.Count; i++)
			{
				_slots[i].SetShipsActive(isActive, except);
			}
		}

		/// <summary>
		/// Leaving the Build tab discards the current slot's build variants. The index check is
		/// needed because UpdateShips sets it to -1, and CurrentSlot indexes the list directly.
		/// </summary>
		private void OnTabChanged(ShipyardTabActivated e)
		{
			if (e.Previous == ShipyardTabType.Build && CurrentSlotIndex >= 0)
			{
				CurrentSlot.DestroyVariants();
			}
		}

		/// <summary>
		/// Redraws the current slot only while the yard is shown, so other tabs keep their state.
		/// </summary>
		private void OnTimersLoaded(TimersLoadedEvent e)
		{
			if (CurrentTab == ShipyardTabType.Yard)
				ShowSlot(CurrentSlotIndex);
		}

		private void OnShowShipGrid(ShowShipGridEvent e)
		{
			EventManager.Detach<ShowShipGridEvent>(OnShowShipGrid);
			CurrentSlot.SetGridVisibility(true, false);
		}

		/// <summary>
		/// The ship notification shows when the flow is completed and there is a new ship, or
		/// during the flow's buy state; &amp;&amp; binds before ||. The player's ships are rebuilt
		/// (null buy list) before ShowYardUi positions them.
		/// </summary>
		[UsedImplicitly]
		public void GoBackToYard()
		{
			var showNotification = _firstTimeFlow.IsCompleted() && Achievements.Instance.HasNewShip() ||
			                       _firstTimeFlow.IsBuyState();

			m_shipNotificationSprite.SetActive(showNotification);

			UpdateShips(null);
            ShowYardUi();

            if (_firstTimeFlow.IsAfterFlow())
            {
                m_techNotificiationSprite.SetActive(CustomScriptableObject<ModuleDatabase>.Instance.HasNewTechAvailable());
            }
        }

        public void HideTechNotification()
        {
            m_techNotificiationSprite.SetActive(false);
        }

        private void DestroyShips()
		{
			foreach(var slot in _slots)
			{
				slot.DestroyAll();
			}
		}

		/// <summary>
		/// The tab is switched first because PositionShips picks _yardBounds or _buyBounds from
		/// CurrentTab. The grid flag is cleared only after ShowSlot has run, so ShowSlot does not
		/// arm the grid handler here.
		/// </summary>
		internal void ShowYardUi()
		{
			CurrentTab = ShipyardTabType.Yard;
            m_shipInfoPanel.gameObject.SetActive(_firstTimeFlow.IsAfterFlow());
			m_shipInfoPanel.Move(-245f);
			PositionShips(buying: false);
			m_modButton.gameObject.SetActive(_firstTimeFlow.IsCompleted());
			
			var data = _firstTimeFlow.data;
			m_yardLeftButton.gameObject.SetActive(data.isYardSlotButtonsActive);
			m_yardRightButton.gameObject.SetActive(data.isYardSlotButtonsActive);

            data.OnEnterYard?.Invoke();
			ShowSlot(_lastSlot);
            _showShipGridAtStop = false;
		}

		/// <summary>
		/// Does nothing on an empty slot. Otherwise it switches to Build, stops the tutorial
		/// highlight from player level 3, and arms the grid for the next ShowSlot.
		/// </summary>
		[UsedImplicitly]
		public void EditShip()
		{
			if (CurrentSlot.IsEmpty)
				return;
			
			CurrentTab = ShipyardTabType.Build;
			if(_playerData.PlayerLevel >= 3)
				FTFHighlighter.Instance.StopHighlight();
			_showShipGridAtStop = true;
			m_shipInfoPanel.gameObject.SetActive(false);
		}

		/// <summary>
		/// Same flow as EditShip, but it opens the Mods tab.
		/// </summary>
		private void ShowModUi()
		{
			if (CurrentSlot.IsEmpty)
				return;

			CurrentTab = ShipyardTabType.Mods;
			if(_playerData.PlayerLevel >= 3)
				FTFHighlighter.Instance.StopHighlight();
			_showShipGridAtStop = true;
			m_shipInfoPanel.gameObject.SetActive(false);
		}

		internal void ShowBuildAccept()
		{
			_buildUi.ShowBuildAccept();
		}

		/// <summary>
		/// Unlike ShowYardUi, this does not reposition ships or show a slot; it only switches the
		/// tab, panel and arrow visibility and fires the flow hook.
		/// </summary>
		public void ShowBuyUI()
		{
			CurrentTab = ShipyardTabType.Buy;
			Achievements.Instance.SetSeenShip((int)ShipyardTabType.Buy);
			FTFHighlighter.Instance.StopHighlight();
			m_shipInfoPanel.gameObject.SetActive(true);
			_showShipGridAtStop = true;
			m_shipInfoPanel.Move(-85f);

			var data = _firstTimeFlow.data;
			m_buyLeftButton.gameObject.SetActive(data.isBuySlotButtonsActive);
			m_buyRightButton.gameObject.SetActive(data.isBuySlotButtonsActive);

			data.OnEnterBuy?.Invoke();
		}

		bool IEscapeHandler.isActiveAndEnabled => isActiveAndEnabled;

		/// <summary>
		/// Returns true only when Escape closed or cancelled the active tab. Before the first-time
		/// flow completes, and on the Yard tab, it returns false so other handlers can act.
		/// </summary>
		public bool OnEscapePressed()
		{
			if (!_firstTimeFlow.IsCompleted())
				return false;
			
			switch (CurrentTab)
			{
				case ShipyardTabType.Buy:
					_buyUI.CloseBuyUI();
					break;
				case ShipyardTabType.Build:
					_buildUi.CancelModifications();
					break;
				case ShipyardTabType.Mods:
					_modUi.CloseModUI();
					break;
				default:
					return false;
			}
			return true;
		}

        /// <summary>
        /// Rebuilds every ship object from scratch and leaves CurrentSlotIndex at -1. It does not
        /// position ships, so callers follow it with PositionShips and ShowSlot, as ShowYardUi
        /// does.
        /// </summary>
        public void UpdateShips(List<Blueprint> buyList = null)
        {
            if (_unlockSlotLock != null)
            {
                Destroy(_unlockSlotLock.gameObject);
                _unlockSlotLock = null;
            }

            DestroyShips();
            _shipPositions.Clear();
            CurrentSlotIndex = -1;

            if (buyList == null)
            {
                var slotsOpen = _shipyard.SlotsOpen;

                for (int slot = 0; slot < slotsOpen; slot++)
                {
                    // Only open slots are visited. Slots past SlotsOpen are left with nothing
                    // after DestroyShips.
                    var shipSlot = _slots[slot];
                    // Если слот открыт (т.е. существует SlotData) - заполняем его
                    var slotData = shipSlot.Data;
                    if (slotData != null)
                    {
                        var shipBuildData = slotData.CurrentBuildData;
                        ShipData main = shipBuildData.Main;
                        var mainShip = _shipService.InstantiateShip(ShipKind.Build, true, _playerData.ModulesData, null, null);

                        // A ship counts as a trial only when its slot is flagged and the trial
                        // service returns an id for that slot index. Every other path clears both
                        // trial fields explicitly.
                        if (slotData.IsTrial)
                        {
                            string freeShipId = _shipTrialService.GetAvailableSlotTrial(slot);
                            if (!string.IsNullOrEmpty(freeShipId))
                            {
                                mainShip.IsTrial = true;
                                mainShip.ShipTrialId = freeShipId;
                            } 
                            else
                            {
                                mainShip.IsTrial = false;
                                mainShip.ShipTrialId = null;
                            }
                        }
                        else
                        {
                            mainShip.IsTrial = false;
                            mainShip.ShipTrialId = null;
                        }

                        mainShip.LoadData(main, ShipLoadState.Shipyard);
                        mainShip.RenameShip(true, 0);

                        // Only the first support entry is used, even if more are stored.
                        ShipData suppShip = shipBuildData.Supports?.FirstOrDefault();
                        Ship shipSup = null;

                        // A support ship is built only when the main ship can take one and support
                        // data exists. It copies the main ship's trial state.
                        if (mainShip.HasSupport && suppShip != null)
                        {
                            shipSup = _shipService.InstantiateShip(ShipKind.Build, true, _playerData.ModulesData, mainShip, null);
                            shipSup.LoadData(suppShip, ShipLoadState.Shipyard);
                            shipSup.RenameShip(false, 1);
                            shipSup.IsTrial = mainShip.IsTrial;
                            shipSup.ShipTrialId = mainShip.ShipTrialId;
                        }
                        shipSlot.SetShips(mainShip, shipSup);
                    }
                    // Иначе рисуем заглушку
                    else
                    {
                        shipSlot.SetEmptyGraphics(m_emptySlotPrefab);
                    }
                }

                // Reinitialised only after the player's own ships are built, not for buy previews.
                NonPersistentSingleton<ShipPurchaseCategorySelector>.Instance.InitList();
            }
            else
            {
                // Blueprint i goes into slot i, so filled buy slots are contiguous from 0.
                // PositionShips relies on this when it counts non-empty slots.
                for (int i = 0; i < buyList.Count; i++)
                {
                    List<Ship> shipsSup = null;
                    var ship = buyList[i];
                    var mainShip = _shipService.InstantiateShip(ShipKind.Build, false, _playerData.ModulesData, null, null);

                    // Preview ships are loaded from fresh ShipData built from the blueprint name,
                    // not from saved player data.
                    var shipData = new ShipData(ship.name, 0, "2-0", null);
                    mainShip.LoadData(shipData, ShipLoadState.BuyUi);
                    mainShip.RenameShip(true, 0);

                    if (ship.supportShip != null)
                    {
                        shipsSup = new List<Ship>();

                        var shipSup = _shipService.InstantiateShip(ShipKind.Build, false, _playerData.ModulesData, mainShip, null);
                        var shipSuppData = new ShipData(ship.supportShip.name, 0, "2-0", null);
                        shipSup.LoadData(shipSuppData, ShipLoadState.BuyUi);
                        shipSup.RenameShip(false, 1);
                        shipsSup.Add(shipSup);
                    }

                    _slots[i].SetShips(mainShip, shipsSup);
                }
            }

            // The bubble count comes from VisibleSlotCount in both modes.
            _pageBubbles.SetBubbleCount(VisibleSlotCount);
            Doors.Instance.Open();
        }

        /// <summary>
        /// Returns the orthographic size at which a world-space size fits inside the bounds rect.
        /// Both ratios divide Screen.height, because an ortho size is half the view height and
        /// pixels per world unit are the same on both axes. For example, with Screen.height 1080,
        /// bounds 540x360 and size 20x10: height gives 3*10=30, width gives 2*20=40, and the larger
        /// value halved is 20, then divided by the rect's scale factor.
        /// </summary>
        internal float CalculateOrthoSize(Vector2 size, RectTransform fitInto)
        {
            Vector2 boundsSize = fitInto.rect.size;
            float orthoHeight = Screen.height / boundsSize.y;
            float orthoWidth = Screen.height / boundsSize.x;

            return 0.5f * Mathf.Max(orthoHeight * size.y, orthoWidth * size.x) / fitInto.GetScaleFactor();
        }

        /// <summary>
        /// Treats a main ship and its support as one block. Widths add together with the padding,
        /// and the height is the taller of the two. For example, main 8x6 and support 4x7 give
        /// 12.5x7.
        /// </summary>
        internal float CalculateOrthoSize(Slot slot, RectTransform fitInto)
        {
            Vector2 size = slot.Main.GridSize;
            if (slot.HasSupportInSlot)
            {
                Vector2 size2 = slot.FirstSupport.GridSize;
                size.x += size2.x + SupportShipPadding;
                size.y = Mathf.Max(size.y, size2.y);
            }

            return CalculateOrthoSize(size, fitInto);
        }

        /// <summary>
        /// Lays out slots along x, centring each slot's content on the running x. It records the
        /// camera position and size for each slot. Buy mode lays out only the filled slots; yard
        /// mode lays out VisibleSlotCount slots, including the locked preview.
        /// </summary>
        internal void PositionShips(bool buying)
        {
            _shipPositions.Clear();
            _cameraPositions.Clear();
            _cameraSizes.Clear();

            float x = 0f;
            var buildCount = buying ? _slots.Count(s => !s.IsEmpty) : VisibleSlotCount;
            var fitInto = CurrentTab == ShipyardTabType.Buy ? _buyBounds : _yardBounds;
            var camera = Camera.main;

            for (int slot = 0; slot < buildCount; slot++)
            {
                var shipSlot = _slots[slot];
                bool isEmpty = shipSlot.IsEmpty;
                // Empty slots get a fixed size of 10, which matches the fallback in GetCameraSize
                // and the size ShowSlot uses for empty slots.
                var cameraSize = isEmpty ? 10f : CalculateOrthoSize(shipSlot, fitInto);
                _cameraSizes.Add(cameraSize);
                _cameraPositions.Add(new Vector3(x, fitInto.GetBoundsOffsetY(camera, cameraSize), -15f));

                if (isEmpty)
                {
                    var pos = new Vector3(x, 0f, 0f);
                    var emptyGraphics = shipSlot.EmptyGraphics;
                    if (emptyGraphics != null)
                        emptyGraphics.transform.position = pos;

                    _shipPositions.Add(pos);
                    x += 60f;
                }
                else
                {
                    Ship main = shipSlot.Main;

                    if (shipSlot.HasSupportInSlot)
                    {
                        Ship support = shipSlot.FirstSupport;
                        var mainGridSize = main.GridSize;
                        var supGridSize = support.GridSize;

                        // These offsets centre the pair on x. For main width 8, support width 4
                        // and padding 0.5, the main ship sits at x-2.25 and the support at x+4.25,
                        // the edges are 0.5 apart, and x then advances by 62.5.
                        main.Transform.position = new Vector3(
                            x - supGridSize.x / 2.0f - SupportShipPadding / 2.0f, 0f, 0f);
                        support.Transform.position = new Vector3(
                            x + mainGridSize.x / 2.0f + SupportShipPadding / 2.0f, 0f, 0f);
                        _shipPositions.Add(new Vector3(x, 0f, 0f));

                        x += mainGridSize.x + supGridSize.x + SupportShipPadding + ShipSlotPadding;
                    }
                    else
                    {
                        main.Transform.position = new Vector3(x, 0f, 0f);
                        _shipPositions.Add(new Vector3(x, 0f, 0f));
                        x += main.GridSize.x + ShipSlotPadding;
                    }
                }
            }

            // In yard mode the lock goes to the camera position of the last laid-out slot,
            // flattened to z 0. While fewer than ten slots are open, VisibleSlotCount makes that
            // the slot just past the open ones.
            if (!buying && !_shipyard.AllSlotsOpen)
            {
                if (_unlockSlotLock == null)
                {
                    _unlockSlotLock = Instantiate(m_unlockSlotLockPrefab);
                    _unlockSlotLock.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                }

                _unlockSlotLock.transform.position = _cameraPositions.Last().WithZ(0f);
            }

            _buildCameraController.Set(_cameraPositions, _cameraSizes, _shipPositions.Count);
        }

        /// <summary>
        /// Indices outside 0..9 or outside the slot list are ignored, so NextShip and PreviousShip
        /// do nothing past either end.
        /// </summary>
        public void ShowSlot(int slotIndex)
        {
            if (slotIndex >= 10)
            {
                return;
            }

            if (slotIndex < 0 || slotIndex >= _slots.Count)
            {
                return;
            }

            _buildCameraController.SetPosition(slotIndex);

            if (_firstTimeFlow.IsAfterFlow())
            {
                // The yard right arrow stops at the last visible slot, including the locked
                // preview. The buy right arrow stops at the last positioned buy ship.
                m_yardLeftButton.interactable = slotIndex > 0;
                m_yardRightButton.interactable = slotIndex < VisibleSlotCount - 1;
                m_buyLeftButton.interactable = slotIndex > 0;
                m_buyRightButton.interactable = slotIndex < _shipPositions.Count - 1;
            }

            var data = _firstTimeFlow.data;
            // Slots at or past SlotsOpen show the cost of the next slot and cannot be edited.
            if (slotIndex >= _shipyard.SlotsOpen)
            {
                m_unlockCostText.gameObject.SetActive(true);
                m_unlockCostText.text = CustomScriptableObject<Settings>.Instance.GetNextSlotCost(_shipyard.SlotsOpen).ToString();
                m_editButton.interactable = false;
            }
            else
            {
                m_unlockCostText.gameObject.SetActive(false);
                m_editButton.interactable = data.isBuildButtonInteractable;
            }

            CurrentSlotIndex = slotIndex;

            EventManager.Send(new ShipyardSlotActivated(slotIndex));

			if(CurrentTab == ShipyardTabType.Yard)
			{
				_lastSlot = slotIndex;
				_buyShipButton.Check();
			}

			data.OnChangeSlot?.Invoke(CurrentSlotIndex);

			if(_playerData.PlayerLevel >= 2 && data.highlightSlotPurchase)
			{
				if(CurrentSlotIndex == 0)
					FTFHighlighter.Instance.HighlightRightArrow();

				else if(CurrentSlotIndex == 1)
					FTFHighlighter.Instance.HighlightBuySlot();
			}
			
			_pageBubbles.SetActive(CurrentSlotIndex);
			var slot = CurrentSlot;
			if (!slot.IsEmpty)
            {
                Ship ship = slot.Main;
                m_modButton.gameObject.SetActive(ship.ModCount() > 0);

                // The stored new-ship name is cleared once the player views that ship after the
                // flow is complete.
                if (PlayerPrefs.GetString("NewShip") == ship.GetRawName() &&
                    BehaviourSingleton<FirstTimeFlow>.Instance.IsCompleted())
                {
                    PlayerPrefs.SetString("NewShip", string.Empty);
                }

                if (CurrentTab == ShipyardTabType.Buy)
                    _buyUI.Refresh(slot);

                m_shipInfoPanel.SetShip(ship);
                m_unlockSlotButton.gameObject.SetActive(false);

                if (_showShipGridAtStop)
                {
                    // Detaching before attaching keeps repeated ShowSlot calls from stacking
                    // handlers.
                    EventManager.Detach<ShowShipGridEvent>(OnShowShipGrid);
                    EventManager.Attach<ShowShipGridEvent>(OnShowShipGrid);
                }

                _moduleUiHandler.Ship = ship;
                // The power meter follows the shown ship only on the Build tab, while the module
                // handler follows it on every tab.
                if(CurrentTab == ShipyardTabType.Build)
                    NonPersistentSingleton<PowerMeter>.Instance.Ship = ship;
                var fitInto = CurrentTab == ShipyardTabType.Buy ? _buyBounds : _yardBounds;
                _buildCamera.ShowSlot(slot, fitInto);
            }
            else
            {
                m_modButton.gameObject.SetActive(false);

                // An empty slot below SlotsOpen is open but unfilled. An empty slot at or past it
                // is locked and offers the unlock button.
                if (CurrentSlotIndex < _shipyard.SlotsOpen)
                {
                    m_unlockSlotButton.gameObject.SetActive(false);
                    m_shipInfoPanel.SetEmptySlotState();
                }
                else
                {
                    m_unlockSlotButton.gameObject.SetActive(true);
                    m_shipInfoPanel.SetLockedSlotState();
                }

                m_editButton.interactable = false;
                // Uses the slot's recorded camera position, or the camera's current position if
                // none was recorded, with the same size 10 as empty slots in PositionShips.
                _buildCamera.ShowEmpty(GetCameraPosition(), 10f);
            }
        }

        public void NextShip()
        {
            BehaviourSingleton<TrackerManager>.Instance.SendTutorialEvent(TrackEventName.TE_Tutorial_NextShipButton);
            ShowSlot(CurrentSlotIndex + 1);
        }

        public void PreviousShip()
        {
            ShowSlot(CurrentSlotIndex - 1);
        }

		internal void OpenShipCategories()
		{
			if (_buyShipButton.IsClickable)
				_buyUI.OpenShipCategories(CurrentSlot);
		}

        /// <summary>
        /// The battle starts with the current slot's index. The tracking event then reads the
        /// current ship's blueprint name.
        /// </summary>
        public void GoToBattle()
        {
            BehaviourSingleton<TrackerManager>.Instance.SendTutorialBattleButton();
	        _battleManager.GoToBattle(CurrentSlotIndex, false);
	        var blueprint = GetCurrentShip().Blueprint;
	        var shipName = blueprint.name;
	        var tracker = BehaviourSingleton<TrackerManager>.Instance;
	        tracker.PrepareEvent(TrackEventName.TE_BattleArenaButton);
	        tracker.AddEventAttribute("MyShip", shipName);
	        tracker.FlushPreparedEvent();
        }

        /// <summary>
        /// Set to -1 by UpdateShips until ShowSlot runs. CurrentSlot and GetCurrentShipPosition
        /// need it to be a valid index.
        /// </summary>
        public int CurrentSlotIndex { get; private set; }

		[UsedImplicitly]
		public void BuyShipyardSlot()
		{
			// The cost depends on how many slots are already open. The unlock button is disabled
			// before the server request and load popup.
			var slotCost = CustomScriptableObject<Settings>.Instance.GetNextSlotCost(_shipyard.SlotsOpen);
			if (_playerData.HardCurrency >= slotCost)
			{
				m_unlockSlotButton.enabled = false;
				
				BehaviourSingleton<TrackerManager>.Instance.PrepareEvent(TrackEventName.TE_BuySlot);
				BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("CelestiumCost", slotCost);
				BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("Slot", _shipyard.SlotsOpen);
				BehaviourSingleton<TrackerManager>.Instance.AddCurrentLevel();
				BehaviourSingleton<TrackerManager>.Instance.FlushPreparedEvent();
				BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("SlotUnlock", slotCost, 0, _shipyard.SlotsOpen.ToString(), false);
				BehaviourSingleton<TrackerManager>.Instance.SendTutorialEvent(TrackEventName.TE_Tutorial_BuySlotButton);

				_serverManager.BuySlot();
				_popupManager.ShowLoadPopup();
			}
			else
			{
				_popupManager.ShowNotEnoughHard(null);
			}
		}

		/// <summary>
		/// Returns null for any index outside the slot list, including -1.
		/// </summary>
		public Ship GetShip(int slot)
		{
			return slot >= 0 && slot < _slots.Count ? _slots[slot].Main : null;
		}

		public Ship GetCurrentShip()
		{
			return GetShip(CurrentSlotIndex);
		}

		internal void DisableSlotArrows()
		{
			m_yardLeftButton.interactable = false;
			m_yardRightButton.interactable = false;
			m_buyLeftButton.interactable = false;
			m_buyRightButton.interactable = false;
		}

		internal void HighlightModuleSlots(Module m)
		{
			GetCurrentShip().HighlightCells(m);
		}

		/// <summary>
		/// Indexes directly, so it needs CurrentSlotIndex between 0 and 9.
		/// </summary>
		public Slot CurrentSlot => _slots[CurrentSlotIndex];

		public Slot GetSlot(int index) => _slots[index];

		private void ToggleShipGrid()
		{
			var slot = CurrentSlot;
			if (slot == null || slot.Main == null)
				return;

			// Flips the grid based on the main ship's current visibility.
			slot.SetGridVisibility(!slot.Main.IsGridVisible, false);
		}

		public int BuyIntoSlot
		{
			get => _buyUI.BuyIntoSlot;
			set => _buyUI.BuyIntoSlot = value;
		}

		/// <summary>
		/// True only for an open slot, so the locked preview slot and -1 are both excluded.
		/// </summary>
		public bool IsCurrentSlotValid => CurrentSlotIndex >= 0 && CurrentSlotIndex < _shipyard.SlotsOpen;

		public bool IsBuildOrModsMode => CurrentTab == ShipyardTabType.Build || CurrentTab == ShipyardTabType.Mods;
		public bool IsBuildMode => CurrentTab == ShipyardTabType.Build;

		/// <summary>
		/// In Buy and Mods, a click toggles the grid. Otherwise an empty slot opens the ship
		/// categories and a filled slot opens the editor.
		/// </summary>
		public void ShipClicked()
		{
			if (CurrentTab == ShipyardTabType.Buy || CurrentTab == ShipyardTabType.Mods)
				ToggleShipGrid();
			else if (CurrentSlot.IsEmpty)
				OpenShipCategories();
			else
				EditShip();
		}

		/// <summary>
		/// Falls back to 10, the empty-slot size, when the index has no recorded size.
		/// </summary>
		internal float GetCameraSize()
		{
			return CurrentSlotIndex < _cameraSizes.Count && CurrentSlotIndex >= 0
				? _cameraSizes[CurrentSlotIndex]
				: 10f;
		}

		internal Vector3 GetCameraPosition()
		{
			return CurrentSlotIndex < _cameraPositions.Count && CurrentSlotIndex >= 0
				? _cameraPositions[CurrentSlotIndex]
				: BuildCamera.Instance.Transform.position;
		}

		/// <summary>
		/// Indexes directly without the bounds checks used by the two camera getters above.
		/// </summary>
		public Vector3 GetCurrentShipPosition() => _shipPositions[CurrentSlotIndex];

		/// <summary>
		/// Counts the filled slots per ship class.
		/// </summary>
		public Dictionary<ShipClass, int> GetClassesInHangar() => _slots.Where(x => !x.IsEmpty)
			.GroupBy(x => x.Class).ToDictionary(x => x.Key, y => y.Count());

		/// <summary>
		/// Picks the first filled slot whose main ship's raw name matches, or slot 0 if none does.
		/// </summary>
		internal void ShowSlotWithShip(string shipBpName)
		{
			int slotIndex = _slots.FindIndex(x => !x.IsEmpty && x.Main.GetRawName().Equals(shipBpName));
			if (slotIndex < 0)
				slotIndex = 0;

			ShowSlot(slotIndex);
		}

		/// <summary>
		/// Waits one frame before rebuilding the yard.
		/// </summary>
		private IEnumerator GoBackToYardNextFrame()
		{
			yield return null;
			GoBackToYard();
		}
	}

	/// <summary>
	/// Shown only from player level 3 once the first-time flow is completed. The level listener
	/// stays subscribed from Awake to OnDestroy, so a hidden button can reappear when the level
	/// changes.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class ShowButtonDailyQuest : MonoBehaviour
	{
		[Inject] private PlayerData _playerData;
		[Inject] private PopupManager _popupManager;
		[Inject] private FirstTimeFlow _firstTimeFlow;
		
		private void Awake()
		{
			GetComponent<Button>().onClick.AddListener(() =>
				{
					_popupManager.ShowDailyActivitiesPopup();
				}
			);
			_playerData.PlayerLevelChanged += OnPlayerLevelChanged;
		}

		private void OnEnable()
		{
			Check();
		}

		private void OnDestroy()
		{
			_playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
		}

		private void OnPlayerLevelChanged()
		{
			Check();
		}

		private void Check()
		{
			gameObject.SetActive(_playerData.PlayerLevel >= 3 && _firstTimeFlow.IsCompleted());
		}
	}

	/// <summary>
	/// Asks the player menu to switch to the campaign tab through the event system.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class ShowCampaignsButton : MonoBehaviour
	{
		private void Awake()
		{
			GetComponent<Button>().onClick.AddListener(OnClick);
		}

		private void OnClick()
		{
			EventManager.Send(new PlayerMenuTabRequested(PlayerMenuTabType.Campaign));
		}
	}
}
