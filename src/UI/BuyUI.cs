/*
 * Shipyard tab that shows buy, locked-buy or research controls for the ship in the current slot
 * and sends purchase or research requests to the server. Refresh picks a state from the ship's
 * research state, the player level and the tutorial's slot list, and SetState shows the matching
 * object while remembering the previous state for the mods view toggle. OpenShipCategories records
 * the target slot and any ship being replaced; buying then goes through a replace confirmation if
 * a ship was there. Until the first-time flow is complete, the close button is hidden and the mods
 * view is locked.
 */
using Data;
using Server.Request;
using System;
using System.Linq;
using UI.Panels;
using UI.Popup;
using UI.ShipInfo;
using Utils;
using Utils.Localization;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using Data.Purchases;

namespace UI
{
	public class BuyUI : MonoBehaviour, IShipyardTab
	{
		private static class Locale
		{
			public const string BuyRequireLevel = "%REQUIRE_LEVEL%";
			public const string BuyOr           = "%OR%";

			public const string Error = "%ERROR%";
		}

		[SerializeField] private Button _buyButton;
		[SerializeField] private Text _buyPrice;
		[SerializeField] private Button _researchButton;
		[SerializeField] private Button _buyLockedButton;
		[SerializeField] private Text _buyLockedPrice;
		[SerializeField] private Text _lockedText;
		[Space]
		[SerializeField] private Button _closeButton;
		[Space]
		[SerializeField] private Button _showModsButton;
		[SerializeField] private Button _hideModsButton;
		[SerializeField] private GameObject _normalState;
		[SerializeField] private GameObject _lockedState;
		[SerializeField] private GameObject _researchState;
		[Space]
		[SerializeField] private SchemeProgressBar _schemeProgressBar;
		[SerializeField] private Text _mkText;

		[Space]
		[SerializeField] private string _buyLockFormat = "{0} {1}!\n{2}";

		[Inject] private readonly PlayerData _player;
		[Inject] private readonly Localizer _localizer;
		[Inject] private readonly ShipyardUI _shipyardUI;
		[Inject] private readonly BuildHelper _buildHelper;
		[Inject] private readonly ShipService _shipService;
		[Inject] private readonly PopupManager _popupManager;
		[Inject] private readonly IInstantiator _instantiator;
		[Inject] private readonly FirstTimeFlow _firstTimeFlow;
		[Inject] private readonly ServerManager _serverManager;
		[Inject] private readonly SchemeService _schemeService;
		[Inject] private readonly ShipInfoPanel _shipInfoPanel;
		[Inject] private readonly ExchangeService _exchangeService;

		/// <summary>
		/// Localized name of the ship in the slot when categories were opened; null for an empty
		/// slot, which skips the replace confirmation.
		/// </summary>
		private string _shipToReplace;
		/// <summary>
		/// While set, SetModsViewState forces the mods view off whatever state is requested.
		/// </summary>
		private bool _isModViewLocked;
		/// <summary>
		/// Ship whose mod preview was switched on, kept so the preview can be switched off even if
		/// the current ship has changed since.
		/// </summary>
		private Ship _highlightedShip;
		private BuyUIState _state;
		/// <summary>
		/// State active before the last SetState call; HideModsView returns to it.
		/// </summary>
		private BuyUIState _prevState;

		/// <summary>
		/// Slot index sent with every purchase request; OpenShipCategories sets it from the slot
		/// being filled.
		/// </summary>
		public int BuyIntoSlot { get; set; }
		public ShipyardTabType Type => ShipyardTabType.Buy;

		private enum BuyUIState
		{
			Normal,
			Locked,
			ModsView,
			Research
		}

		/// <summary>
		/// Subscribed only while enabled, so scheme changes made while the panel is hidden do not
		/// refresh it.
		/// </summary>
		void OnEnable() => _player.ShipSchemesDataChanged += OnSchemeChanged;

		private void Start()
		{
			_buyButton.onClick.AddListener(BuyShip);
			_buyLockedButton.onClick.AddListener(BuyLocked);
			_researchButton.onClick.AddListener(Research);
			_closeButton.onClick.AddListener(CloseBuyUI);
			_showModsButton.onClick.AddListener(ShowModsView);
			_hideModsButton.onClick.AddListener(HideModsView);

			_firstTimeFlow.StateChanged += OnTutorialStateChanged;
			// During the tutorial the player can neither close the panel nor open the mods view.
			if (!_firstTimeFlow.IsCompleted())
			{
				_closeButton.gameObject.SetActive(false);
				LockMods();
			}
		}

		void OnDisable() => _player.ShipSchemesDataChanged -= OnSchemeChanged;

		/// <summary>
		/// Unsubscribed on destroy rather than disable because the subscription is made once in
		/// Start.
		/// </summary>
		void OnDestroy() => _firstTimeFlow.StateChanged -= OnTutorialStateChanged;

		public void SetActive(bool isActive) => gameObject.SetActive(isActive);

		/// <summary>
		/// Any flow state change unlocks the mods view, while the close button appears only once
		/// the flow reports completion.
		/// </summary>
		void OnTutorialStateChanged(FlowState state)
		{
			_closeButton.gameObject.SetActive(_firstTimeFlow.IsCompleted());
			UnlockMods();
		}

		void OnSchemeChanged(ShipSchemesData e) => Refresh(_shipyardUI.CurrentSlot);

		internal void Refresh(Slot slot)
		{
			var ship      = slot.Main;
			// A null list means no restriction; otherwise the buy button works only for the listed
			// slot indices.
			var canBuySlots = _firstTimeFlow.data.canBuySlots;
			var canBuy    = canBuySlots == null || canBuySlots.Contains(slot.Index);
			var researchState = _schemeService.GetShipResearchState(ship.Blueprint);
			var isFreeOrResearched = researchState.IsFreeOrResearched;
			if (isFreeOrResearched)
			{
				// A researched ship bypasses the level gate; only a free ship needs the level.
				// Example: RequiredLevel 10, PlayerLevel 7 gives Locked for a free ship but Normal
				// for a researched one.
				var canBuySoft = ship.RequiredLevel <= _player.PlayerLevel || !researchState.IsFree;
				if (!canBuySoft)
				{
					// The hard-currency alternative and its "or" text appear only if the
					// requirement is within ShipLevelHard and hard buying is allowed.
					var canBuyHard = ship.RequiredLevel <= _shipService.ShipLevelHard && _shipService.IsBuyingWithHardAllowed();
					_buyLockedButton.gameObject.SetActive(canBuyHard);
					var orPart = canBuyHard? _localizer.Convert(Locale.BuyOr) : string.Empty;
					_lockedText.text = string.Format(_buyLockFormat, _localizer.Convert(Locale.BuyRequireLevel), ship.RequiredLevel, orPart);
					_buyLockedPrice.text = StringUtil.DotFormat(ship.HardCost);
				}

				// Set in both Normal and Locked states; trial ships and slots outside the tutorial
				// list cannot be bought for soft currency.
				_buyButton.interactable = !ship.IsTrial && canBuy;
				_buyPrice.text = StringUtil.DotFormat(ship.GetCost());
				SetState(canBuySoft ? BuyUIState.Normal : BuyUIState.Locked);
			}
			else
				SetState(BuyUIState.Research);

			_schemeProgressBar.SetModel(ship);
			_mkText.text = ship.Blueprint.GetLocalizedSpecialDescription();
		}

		void BuyShip()
		{
			// With no ship to replace, or during the tutorial, the purchase starts at once and the
			// tutorial tracker event is sent; otherwise the replace popup asks first and runs
			// ActuallyBuyShip on confirmation.
			if (_shipToReplace == null || !_firstTimeFlow.IsCompleted())
			{
				TrackerManager.Instance.SendTutorialBuyShipPressed();
				ActuallyBuyShip();
			}
			else
			{
				_popupManager.ShowReplacePopup(_shipToReplace, ActuallyBuyShip);
				HelpModuleDrag.Instance.EndScalingSequence();
			}
		}

		void ActuallyBuyShip()
		{
			// The slot is read at call time, so after a confirmation popup the then-current slot
			// is used.
			var ship = _shipyardUI.CurrentSlot.Main;
			var cost = ship.GetCost();
			// Tracking, the load popup and the server request all sit in the callback handed to
			// TryBuyForSoft, so none happen unless the exchange service invokes it.
			_exchangeService.TryBuyForSoft(cost, price =>
			{
				AnalyticsManager.Instance.TrackCurrencyUse("ShipPurchase", price, ship.BlueprintId);
				TrackerManager.Instance.SendBuyShipEvent(ship.BlueprintId, price);
				_popupManager.ShowLoadPopup();
				_serverManager.PurchaseShip(ship.BlueprintId, BuyIntoSlot);
			});
		}

		void BuyLocked()
		{
			if (_shipToReplace == null)
				ActuallyBuyLocked();
			else
				_popupManager.ShowReplacePopup(_shipToReplace, ActuallyBuyLocked);
		}

		void ActuallyBuyLocked()
		{
			var ship = _shipyardUI.CurrentSlot.Main;
			// Hard balance is checked locally; if it is short, only the not-enough popup is shown
			// and nothing is sent.
			if (_player.HardCurrency >= ship.HardCost)
			{
				var price = new Price(hard: ship.HardCost);
				AnalyticsManager.Instance.TrackCurrencyUse("LockedShip", price, ship.BlueprintId);
				TrackerManager.Instance.SendBuyShipEvent(ship.BlueprintId, price);
				_popupManager.ShowLoadPopup();
				_serverManager.PurchaseShip(ship.BlueprintId, BuyIntoSlot, isLockedPurchase: true);
			}
			else
				_popupManager.ShowNotEnoughHard();
		}

		void Research()
		{
			var slot           = _shipyardUI.CurrentSlot;
			var ship           = slot.Main;
			var state          = _schemeService.GetShipResearchState(ship.Blueprint);
			// Already researched: a refresh is enough to switch to the buy controls.
			if (state.IsResearched)
			{
				Refresh(slot);
				return;
			}

			// The scheme count is checked locally, so a request is sent only when enough schemes
			// are held.
			if (state.CurrentSchemes < state.RequiredSchemes)
			{
				var message = _localizer.Convert("%NOT_ENOUGH_SCHEMES%");
				_buildHelper.Show(message);
				return;
			}

			// The panel refreshes when the request's callback runs, using whichever slot is
			// current at that moment.
			_serverManager.Send(new ResearchShipRequest(ship.BlueprintId, () => Refresh(_shipyardUI.CurrentSlot)));
		}

		internal void OpenShipCategories(Slot currentSlot)
		{
			BuyIntoSlot = currentSlot.Index;
			var main     = currentSlot.Main;
			// An empty slot gives null, so buying into it needs no replace confirmation.
			_shipToReplace = main == null ? null : main.Blueprint.GetLocalizedFullName();
			ShipPurchaseCategorySelector.Instance.Show();
		}

		internal void CloseBuyUI()
		{
			// The return to the yard runs as the doors' callback, after they have finished
			// closing.
			Doors.Instance.Close(_shipyardUI.GoBackToYard);
		}

		void ShowModsView() => SetState(BuyUIState.ModsView);

		/// <summary>
		/// Because SetState updates _prevState, going Normal → ModsView → Hide calls
		/// SetState(Normal).
		/// </summary>
		void HideModsView() => SetState(_prevState);

		void SetModsViewState(bool isActive)
		{
			if (_isModViewLocked)
				isActive = false;
			_hideModsButton.gameObject.SetActive(isActive);
			var ship = _shipyardUI.GetCurrentShip();
			// The show button appears only outside the mods view and only for a ship with at least
			// one mod.
			var hasMods = ship != null && ship.ModCount() > 0;
			_showModsButton.gameObject.SetActive(!isActive && hasMods);

			if (isActive)
			{
				if (ship != null)
				{
					ship.SetPreviewMods(true);
					_highlightedShip = ship;
				}

				_shipInfoPanel.SetShipCellsInfoMode(ShipCellsInfoMode.All);
			}
			else
			{
				if (_highlightedShip != null)
				{
					// Preview is switched off on the stored ship, not on the current one.
					_highlightedShip.SetPreviewMods(false, 0);
					_highlightedShip = null;
				}
				_shipInfoPanel.SetShipCellsInfoMode(ShipCellsInfoMode.Current);
			}
		}

		void SetState(BuyUIState newState)
		{
			_normalState.SetActive(newState == BuyUIState.Normal);
			_lockedState.SetActive(newState == BuyUIState.Locked);
			_researchState.SetActive(newState == BuyUIState.Research);
			// Entering ModsView hides all three state objects and shows only the mods view
			// controls.
			SetModsViewState(newState == BuyUIState.ModsView);

			// Previous state must be saved before overwriting, or HideModsView would return to
			// ModsView itself.
			_prevState = _state;
			_state = newState;
		}

		void LockMods()
		{
			if (_isModViewLocked) return;
			_isModViewLocked = true;
			// Locking while the mods view is open leaves it at once.
			if (_state == BuyUIState.ModsView)
				HideModsView();
		}

		void UnlockMods()
		{
			if (!_isModViewLocked) return;
			_isModViewLocked = false;
		}
	}
}
