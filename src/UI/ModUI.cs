/*
 * Shows the shipyard's modification screen for the ship in the current slot, and for its support
 * ship when the slot has one. Showing a ship rebuilds one button per mod and tweens the ships into
 * a row. Picking a mod, by its button or by clicking a cell of the ship, previews it and shows
 * either a hard-currency price or a scheme research price. Buying and researching go to the
 * server: research redraws in its callback, while purchases come back as a ShipUpgradeEvent.
 * _shipIndex picks the shown ship and _currentModIndex the chosen mod, with -1 meaning no mod is
 * chosen.
 */
namespace UI
{
    using System;
    using System.Collections.Generic;
    using DG.Tweening;
    using Data;
    using Extensions;
    using IO;
    using Server.Request;
    using UI.Popup;
    using UnityEngine;
    using UnityEngine.UI;
    using Utils;
    using Utils.Localization;
    using Zenject;
    
    
    public class ModUI : UnityEngine.MonoBehaviour, IShipyardTab
    {
        private const string SelectNotificationId = "%SELECT_MODIFICATION%";
        private const string OwnedId = "%OWNED%";
        private const string OwnedStringFormat = " ({0})";
        private const string ModUnlocked = "%MOD_UNLOCKED%";
        private const string ModResearched = "%MOD_RESEARCHED%";

        [SerializeField]
        private Text _modName;
        [SerializeField]
        private Color _ownedColor;
        [SerializeField]
        private Color _defaultColor;
        [SerializeField]
        private Transform _modButtonContainer;
        [SerializeField]
        private ModButton _modButtonPrefab;
        [SerializeField]
        private Button _purchaseButton;
        [SerializeField]
        private Text _cost;
        [SerializeField]
        private Button _leftButton;
        [SerializeField]
        private Button _rightButton;
        [SerializeField]
        private Button _backButton;
        [SerializeField]
        private RectTransform _bounds;
        [SerializeField]
        private Button _researchButton;
        [SerializeField]
        private Text _researchPrice;
        [SerializeField]
        private CellRaycaster _cellRaycaster;
        /// <summary>
        /// Buttons for the shown ship, indexed by mod; their count is the range of indices that
        /// SelectMod accepts.
        /// </summary>
        private readonly List<ModButton> _buttons = new List<ModButton>();
        [Inject]
        private readonly IInput _input;
        [Inject]
        private readonly PlayerData _player;
        [Inject]
        private readonly Settings _settings;
        [Inject]
        private readonly Localizer _localizer;
        [Inject]
        private readonly ShipyardUI _shipyardUI;
        [Inject]
        private readonly BuildHelper _buildHelper;
        [Inject]
        private readonly PopupManager _popupManager;
        [Inject]
        private readonly ServerManager _serverManager;
        [Inject]
        private readonly SchemeService _schemeService;
        /// <summary>
        /// 0 is the main ship and 1 the support ship; RefreshShip keeps it inside
        /// 0..AllShipCount-1.
        /// </summary>
        private int _shipIndex;
        /// <summary>
        /// -1 means no mod is chosen, and BuyMod, ResearchShipMod and SelectMod then do nothing.
        /// </summary>
        private int _currentModIndex = -1;
        /// <summary>
        /// Ship index at the time of the last purchase request, so the result goes to that ship
        /// even if the player has switched ships since.
        /// </summary>
        private int _upgradeShipIndex;

        private int AllShipCount
        {
            // At most one support ship is reachable with the arrows, so the count is 1 or 2.
            get { return this.CurrentSlot.HasSupportInSlot ? 2 : 1; }
        }
        
        private Slot CurrentSlot
        {
            get { return this._shipyardUI.CurrentSlot; }
        }
        
        private Ship CurrentModShip
        {
            get { return this._shipyardUI.CurrentSlot.GetShip(this._shipIndex); }
        }
        
        private bool IsSupport
        {
            get { return this._shipIndex > 0; }
        }
        
        public ShipyardTabType Type
        {
            get { return ShipyardTabType.Mods; }
        }

        private SchemeVisualSettings Visual
        {
            get { return this._settings.VisualSettings.Scheme; }
        }

        private void Awake()
        {
            this._purchaseButton.onClick.AddListener(this.BuyMod);
            this._leftButton.onClick.AddListener(this.OnLeftButtonClick);
            this._rightButton.onClick.AddListener(this.OnRightButtonClick);
            this._backButton.onClick.AddListener(this.CloseModUI);
            this._researchButton.onClick.AddListener(this.ResearchShipMod);
            // Purchase results arrive through this event, which is detached only in OnDestroy, so
            // results are handled even while the screen is hidden.
            EventManager.Attach<ShipUpgradeEvent>(this.OnShipUpgraded);
        }

        private void OnEnable()
        {
            // A scheme change can move a mod between research and purchase, so the chosen mod is
            // drawn again; SelectMod ignores -1.
            this._player.ShipSchemesDataChanged += this.OnSchemeChanged;
        }

        private void OnDisable()
        {
            this._player.ShipSchemesDataChanged -= this.OnSchemeChanged;
        }

        private void OnDestroy()
        {
            EventManager.Detach<ShipUpgradeEvent>(this.OnShipUpgraded);
        }

        private void Update()
        {
            // A left click on a cell of the shown ship selects the mod the blueprint gives for
            // that cell; clicks on other ships, outside any cell or on a mod index with no button
            // are ignored.
            if (!this._input.GetMouseButtonDown(0))
                return;
            var shipCell = this._cellRaycaster.GetCellFromMouse();
            if (shipCell != null && shipCell.Ship == this.CurrentModShip)
            {
                var gridPosition = shipCell.GridPosition;
                var cellModIndex = shipCell.Ship.Blueprint.GetCellModIndex(gridPosition);
                this.SelectMod(cellModIndex);
            }
        }
        
        private void OnSchemeChanged(ShipSchemesData e)
        {
            this.SelectMod(this._currentModIndex);
        }

        public void SetActive(bool isActive)
        {
            this.gameObject.SetActive(isActive);
            if (isActive)
            {
                this.EnterModUI();
            }
        }

        private void EnterModUI()
        {
            this._currentModIndex = 0;
            // Every ship in the slot is reloaded for the buy screen before the main ship is shown
            // and the opening is tracked.
            this.CurrentSlot.InvokeOnShips(ship => ship.ReloadData(ShipLoadState.BuyUi));

            this.ShowMainShip();
            BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_ModPurchaseOpen, "Ship", this.CurrentModShip.BlueprintId);
        }
        
        private void UpdateArrowButtons()
        {
            this._leftButton.gameObject.SetActive(this.IsSupport);
            // With one ship both arrows are hidden; with two, the left arrow shows only on the
            // support ship and the right arrow only on the main ship.
            this._rightButton.gameObject.SetActive(this._shipIndex < (this.AllShipCount - 1));
        }

        private void RefreshShip(int newIndex)
        {
            // Clamping makes extra arrow clicks harmless: with one ship, index 1 becomes 0.
            this._shipIndex = Mathf.Clamp(newIndex, 0, (this.AllShipCount - 1));
            this.UpdateArrowButtons();
            this.ShowShip();
        }

        private void ShowMainShip()
        {
            this.RefreshShip(0);
        }

        private void OnRightButtonClick()
        {
            this.RefreshShip(this._shipIndex + 1);
        }

        private void OnLeftButtonClick()
        {
            this.RefreshShip(this._shipIndex - 1);
        }

        private void ShowShip()
        {
            var allShips = this.CurrentSlot.GetAllShips(true);
            var target = allShips[this._shipIndex];
            // Showing a ship clears the choice, so both action buttons stay hidden until a mod is
            // picked again.
            this._currentModIndex = -1;
            target.SetPreviewMods(true, 0);
            target.SetGridVisibility(true, true);
            this._modName.text = this._localizer.Convert(SelectNotificationId);
            this._modName.color = this._defaultColor;
            this._purchaseButton.gameObject.SetActive(false);
            this._researchButton.gameObject.SetActive(false);
            this.CreateButtons();
            
            var shipPosition = this._shipyardUI.GetCurrentShipPosition();
            shipPosition.z = 0;
            target.Transform.DOKill();
            target.Transform.DOMove(shipPosition, 1f).Play();
            // The other ships are spaced 40 units per index step from the shown ship: with the
            // support ship shown (index 1) the main ship moves to x - 40, and with the main ship
            // shown the support ship moves to x + 40. DOKill stops earlier tweens so they do not
            // fight the new ones.
            for (var i = 0; i < this._shipIndex; ++i)
            {
                var offset = (i - this._shipIndex) * 40;
                var position = shipPosition + new Vector3(offset, 0, 0);
                var transform = allShips[i].Transform;
                transform.DOKill();
                transform.DOMove(position, 0.6f).Play();
            }
            for (var i = this._shipIndex + 1; i < allShips.Count; ++i)
            {
                var offset = (i - this._shipIndex) * 40;
                var position = shipPosition + new Vector3(offset, 0, 0);
                var transform = allShips[i].Transform;
                transform.DOKill();
                transform.DOMove(position, 0.6f).Play();
            }
            NonPersistentSingleton<BuildCamera>.Instance.ShowShip(target, this._bounds, true);
        }

        private void CreateButtons()
        {
            var ship = this.CurrentModShip;
            foreach (var button in this._buttons)
            {
                // The old buttons are destroyed first, since the shown ship and its mod count may
                // have changed.
                Destroy(button.gameObject);
            }
            this._buttons.Clear();
            
            {
                var modsCount = ship.ModCount();
                for (var i = 0; i < modsCount; ++i)
                {
                    // Owned mods get the owned colour, and each button calls SelectMod with its
                    // own index.
                    Color modColor = ship.HasMod(i) ? this._ownedColor : this._defaultColor;
                    var modButton = Instantiate(this._modButtonPrefab, this._modButtonContainer);
                    modButton.Init(i, modColor, this.SelectMod);
                    this._buttons.Add(modButton);
                }
            }
        }

        /// <summary>
        /// A support ship's price is the base price times the main blueprint's support multiplier
        /// times the number of supports in the blueprint, floored and never below 1. For example,
        /// base 10, multiplier 2 and count 1 give 20, and a product below 1 gives 1.
        /// </summary>
        private int CalculateSupportCost(int baseCost)
        {
            var multiplier = this.CurrentSlot.Main.Blueprint.SupportModPriceMultiplier;
            var count = this.CurrentSlot.SupportCountInBlueprint;
            var result = baseCost * multiplier * count + float.Epsilon;
            return Math.Max(1, Mathf.FloorToInt(result));
        }

        private void SelectMod(int index)
        {
            if (index < 0 || index >= this._buttons.Count)
            {
                return;
            }

            // Single-bit mask used for the preview: index 3 gives 8.
            var mod = 1 << index;

            var ship = this.CurrentModShip;
            ship.SetPreviewMods(true, mod);
            this._currentModIndex = index;
            var hasMod = ship.Mods.HasBit(index);
            for (var i = 0; i < this._buttons.Count; ++i)
            {
                this._buttons[i].SetSelected(i == index);
            }

            var researchState = this._schemeService.GetShipModResearchState(ship.Blueprint, index);
            // Free or researched mods can be bought unless owned already or the ship is a trial.
            // Other mods show the research button with current/required schemes, the current count
            // coloured by whether it is enough.
            if (researchState.IsFreeOrResearched)
            {
                this._purchaseButton.gameObject.SetActive(!hasMod && !this.CurrentModShip.IsTrial);
                this._researchButton.gameObject.SetActive(false);
            }
            else
            {
                this._purchaseButton.gameObject.SetActive(false);
                this._researchButton.gameObject.SetActive(true);
                Color color = researchState.IsEnough ? this.Visual.EnoughColor : this.Visual.NotEnoughColor;
                var coloredCount = StringUtil.GetColoredString(researchState.CurrentSchemes, color);
                this._researchPrice.text = string.Format("{0}/{1}", coloredCount, researchState.RequiredSchemes);
            }

            // The price label is set even when the purchase button is hidden.
            int cost = ship.GetModHardCost(index);
            if(this.IsSupport)
                cost = this.CalculateSupportCost(cost);
            this._cost.text = cost.ToString();
            this._modName.color = hasMod ? this._ownedColor : this._defaultColor;
            var modName = this._localizer.Convert(ship.GetModName(index));
            if (hasMod)
                modName += string.Format(OwnedStringFormat, this._localizer.Convert(OwnedId));
            this._modName.text = modName;
        }

        private void ResearchShipMod()
        {
            if (this._currentModIndex == -1)
                return;
            
            var modIndex = this._currentModIndex;
            var ship = this.CurrentModShip;
            // Checked here before sending, so a lack of schemes shows a message and no request
            // goes out.
            if (ship.GetModSchemeCost(modIndex) > this._schemeService.GetSchemeCount(ship))
            {
                var message = this._localizer.Convert("%NOT_ENOUGH_SCHEMES%");
                this._buildHelper.Show(message);
                return;
            }
            
            // RefreshShip rebuilds the buttons and clears the choice, so the captured modIndex is
            // used to select the mod again once the server confirms.
            this._serverManager.Send(new ResearchShipModRequest(this.CurrentModShip.BlueprintId, modIndex, () =>
            {
                this._popupManager.ShowTimeoutMessage(this._localizer.Convert(ModResearched), 2f);
                this.RefreshShip(this._shipIndex);
                this.SelectMod(modIndex);
            }));
        }

        private void BuyMod()
        {
            if (this._currentModIndex == -1)
                return;
            
            var cost = this.CurrentModShip.GetModHardCost(this._currentModIndex);
            if(this.IsSupport)
                cost = this.CalculateSupportCost(cost);
            // Same price rule as the label, so the check matches the price the player saw.
            if (cost > this._player.HardCurrency)
            {
                this._popupManager.ShowNotEnoughHard(null);
                return;
            }

            // Nothing is applied here; the change lands in OnShipUpgraded when the server answers.
            this._upgradeShipIndex = this._shipIndex;
            this._serverManager.Send(new UpgradeShipRequest(this._shipyardUI.CurrentSlotIndex, this._currentModIndex, this.IsSupport));
        }

        private void OnShipUpgraded(ShipUpgradeEvent e)
        {
            if (!e.Success)
                return;

            this._popupManager.ShowTimeoutMessage(this._localizer.Convert(ModUnlocked), 2f);
            // The mod is applied to the ship and to the slot data using the stored ship index; the
            // screen is redrawn only if that ship is still the one shown.
            var modPart = 1 << e.ModIndex;
            this.CurrentSlot.GetShip(this._upgradeShipIndex).ApplyMod(modPart);
            this.CurrentSlot.ApplyDataModMask(modPart, this._upgradeShipIndex > 0);
            if (this._upgradeShipIndex != this._shipIndex)
                return;

            this._purchaseButton.gameObject.SetActive(false);
            this._modName.color = this._ownedColor;
            this._modName.text += string.Format(OwnedStringFormat, this._localizer.Convert(OwnedId));
            // The buttons are rebuilt so the new mod takes the owned colour, then the mod is
            // selected again.
            this.CreateButtons();
            this.SelectMod(e.ModIndex);
        }

        internal void CloseModUI()
        {
            // Stops the tweens and previews started here and reloads the slot in its shipyard
            // state before the yard UI comes back.
            var slot = this.CurrentSlot;
            slot.KillTweens();
            slot.HidePreviewMods();
            slot.ReloadBuild(ShipLoadState.Shipyard, LoadVariantsMode.SingleVariant);
            this._shipyardUI.ShowYardUi();
        }
    }
}
