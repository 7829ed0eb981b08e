/*
 * Shows one ship class as a purchase category button. Init takes the purchasable blueprints of
 * that class sorted by required level, then sets the lock, the new-ship flag, the icon, the level
 * range and the texts. ReInit repeats Init with the stored class and hard-buying flag. A click
 * closes the doors. Once they are closed, the shipyard is loaded with this category's ships in
 * buying mode and moved to the flagged new ship if there is one, and the category selector is
 * hidden.
 */
using System;
using System.Linq;
using Data;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Zenject;
using Zenject.Internal;

namespace UI
{
    public class ShipCategory : MonoBehaviour, IShipCategory
    {
        private const string LevelId = "%LEVEL%";

        /// <summary>
        /// Filled with the localized level label, the lowest required level and the highest
        /// required level; for example, levels 3 and 12 give "&lt;label&gt; 3 - 12".
        /// </summary>
        [SerializeField] private string _levelStringFormat = "{0} {1} - {2}";
        
        [SerializeField] private Image _icon;
        [SerializeField] private Image _lock;
        [SerializeField] private GameObject _newFlap;
        [SerializeField] private Text _categoryText;
        [SerializeField] private Text _levelText;
        [SerializeField] private Button _button;
        
        [Inject] private readonly BlueprintDatabase _blueprintDatabase;
        [Inject] private readonly Advertisement.PlacementService _placementService;
        [Inject] private readonly ShipService _shipService;
        [Inject] private readonly ShipyardUI _shipyardUi;
        [Inject] private readonly Localizer _localizer;
        [Inject] private readonly PlayerData _player;

        private System.Collections.Generic.List<Blueprint> _ships;
        private string _shipToGoTo;
        private bool _isLocked;
        
        private bool _buyingWithHardAllowed;
        public bool IsAvailable => !_isLocked;
        public ShipClass ShipClass { get; private set; }

        private void Awake()
        {
            _button.onClick.AddListener(OnClick);
        }

        public void Init(ShipClass shipClass, bool buyingWithHardAllowed)
        {
            _buyingWithHardAllowed = buyingWithHardAllowed;

            ShipClass = shipClass;
            _ships = _blueprintDatabase.VisibleForPurchaseBlueprints
                .Where(x => x.Class == shipClass)
                .OrderBy(x => x.requiredLevel)
                .ToList();

            // The "NewShip" preference holds a blueprint name. It flags this category only when
            // that name is among its ships, and that name then becomes the slot to open.
            string newShip = PlayerPrefs.GetString("NewShip");
            bool hasNew = _ships.Any(x => x.bpName == newShip);
            _newFlap.SetActive(hasNew);
            _shipToGoTo = hasNew ? newShip : string.Empty;

            // The category is locked when no ship is reachable at the player's level. When hard
            // buying is allowed, ShipLevelHard gets a second check. For example, levels 10 and 20
            // at player level 5 are locked, but a ShipLevelHard of 12 unlocks the category because
            // 10 ≤ 12.
            _isLocked = _ships.All(x => x.requiredLevel > _player.PlayerLevel);
            if (_isLocked && _buyingWithHardAllowed)
                _isLocked = _ships.All(x => x.requiredLevel > _shipService.ShipLevelHard);
            _lock.gameObject.SetActive(_isLocked);
            
            _icon.sprite = _blueprintDatabase.ClassIcon(shipClass);

            // Below player level 45, a supercarrier category shows "?" for its top level and its
            // name, and its button is disabled.
            bool isSupercarrier = shipClass == ShipClass.Supercarrier && _player.PlayerLevel < 45;
            string min = _ships.Min(e => e.requiredLevel).ToString();
            string max = isSupercarrier ? "?" : _ships.Max(e => e.requiredLevel).ToString();
            _button.interactable = !isSupercarrier;
            _levelText.text = string.Format(_levelStringFormat, _localizer.Convert(LevelId), min, max);
            _categoryText.text = isSupercarrier ? "?" : _blueprintDatabase.LocalizedClassName(shipClass);
        }

        public void ReInit()
        {
            Init(ShipClass, _buyingWithHardAllowed);
        }

        public void OnClick()
        {
            Doors.Instance.Close(OnDoorsClosed);
        }
        
        private void OnDoorsClosed()
        {
            _shipyardUi.UpdateShips(_ships);
            _shipyardUi.PositionShips(buying: true);
            _shipyardUi.ShowBuyUI();
            _shipyardUi.ShowSlotWithShip(_shipToGoTo);
            ShipPurchaseCategorySelector.Instance.HideInstant();
            _placementService.ShowShipClass(ShipClass, _player.PlayerLevel);
        }
    }
}
