/*
 * A purchase category for ships whose visibility is Special, whatever their class. Init collects
 * these ships from all blueprints, orders them by required level and then by class, and sets the
 * new-ship flag from the "NewShip" preference and the localized title. The category is always
 * available. A click loads these ships into the shipyard after the doors close, as a class
 * category does, but it does not notify the placement service.
 */
using System;
using System.Linq;
using Data;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Zenject;

namespace UI
{
    public class ShipSpecialCategory : MonoBehaviour, IShipCategory
    {
        [SerializeField] private GameObject _newFlap;
        [SerializeField] private Text _categoryText;
        [SerializeField] private Button _button;

        [Inject] private readonly BlueprintDatabase _blueprintDatabase;
        [Inject] private readonly ShipyardUI _shipyardUi;
        [Inject] private readonly Localizer _localizer;
        
        private System.Collections.Generic.List<Blueprint> _ships;
        private string _shipToGoTo;
        public bool IsAvailable => true;

        private void Awake()
        {
            _button.onClick.AddListener(OnClick);
        }

        public void Init()
        {
            _ships = _blueprintDatabase.UnsortedBlueprints
                .Where(x => x.Visibility == ShipVisibility.Special)
                .OrderBy(x => x.requiredLevel)
                .ThenBy(x => x.Class)
                .ToList();

            string newShip = PlayerPrefs.GetString("NewShip");
            // Only a name that matches one of these ships shows the flap and becomes the slot to
            // open; otherwise the slot name is empty.
            bool hasNew = _ships.Any(x => x.bpName == newShip);
            _newFlap.SetActive(hasNew);
            _shipToGoTo = hasNew ? newShip : string.Empty;

            _categoryText.text = _localizer.Convert("%SPECIAL_SHIPS%");
        }

        public void ReInit()
        {
            Init();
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
        }
    }
}
