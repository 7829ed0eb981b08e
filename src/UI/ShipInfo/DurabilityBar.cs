/*
 * Shows the current shipyard ship's durability as a row of unit images, with a different title and
 * unit color when the ship is a trial ship. The bar listens for slot activation and repair-end
 * events only while it is enabled, and rebuilds its title and units on each relevant event.
 * Enabling does not refresh by itself, so the bar keeps its last state until an event arrives.
 * With no ship, or with a count of zero, the content panel is hidden.
 */
using Events;
using Extensions;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;
using Services;

namespace UI.ShipInfo
{
    public class DurabilityBar : MonoBehaviour
    {
        [SerializeField]
        private Text _title;
        
        [SerializeField]
        private GameObject _contentPanel;
        
        [SerializeField]
        private Transform _unitsPanel;
        
        [SerializeField]
        private Image _unitPrefab;
        
        [SerializeField]
        private Color _durabilityUnitColor;
        
        [SerializeField]
        private Color _trialBattleUnitColor;
        
        [Inject]
        private readonly ShipyardUI _shipyardUi;

        [Inject]
        private readonly Shipyard _shipyard;
        
        [Inject]
        private readonly ShipTrialService _shipTrialService;
        
        [Inject]
        private readonly Localizer _localizer;
        
        private const string DurabilityTitleKey = "%DURABILITY%";
        private const string TrialBattlesTitleKey = "%TRIAL_BATTLES%";

        private void OnEnable()
        {
            // Subscribing here and detaching in OnDisable keeps a hidden bar from reacting to
            // shipyard events.
            EventManager.Attach<ShipyardSlotActivated>(OnSlotActivated);
            EventManager.Attach<ShipRepairTimeEnded>(OnShipRepairTimeEnded);
        }
        
        private void OnDisable()
        {
            EventManager.Detach<ShipyardSlotActivated>(OnSlotActivated);
            EventManager.Detach<ShipRepairTimeEnded>(OnShipRepairTimeEnded);
        }

        private void OnSlotActivated(ShipyardSlotActivated eventArgs)
        {
            Refresh();
        }

        private void OnShipRepairTimeEnded(ShipRepairTimeEnded eventArgs)
        {
            // A repair ending in any other slot is ignored, because only the active slot is
            // displayed.
            if (eventArgs.Slot != _shipyard.CurrentActiveSlot)
            {
                return;
            }

            Refresh();
        }

        private void Refresh()
        {
            var ship = _shipyardUi.GetCurrentShip();

            if (ship == null)
            {
                _contentPanel.SetActive(false);
                return;
            }

            var shipIsTrial = ship.IsTrial;
            RefreshTitle(shipIsTrial);
            RefreshUnits(shipIsTrial);
        }

        private void RefreshTitle(bool shipIsTrial)
        {
            // The title is the localized text followed by a colon.
            _title.text = _localizer.Convert(shipIsTrial ? TrialBattlesTitleKey : DurabilityTitleKey) + ":";
        }

        private void RefreshUnits(bool shipIsTrial)
        {
            // The same shipyard count is used in both modes; only the title and the unit color
            // differ.
            var unitsCount = _shipyard.GetDurability(_shipyardUi.CurrentSlotIndex);
            if (unitsCount == 0)
            {
                _contentPanel.SetActive(false);
                return;
            }
            _contentPanel.SetActive(true);
            // Old units are cleared first so repeated refreshes don't add to them; for example, a
            // count of 3 instantiates 3 new images.
            _unitsPanel.ClearChildren();
            for (var i = 0; i < unitsCount; i++)
            {
                var unit = Instantiate(_unitPrefab, _unitsPanel);
                unit.color = shipIsTrial ? _trialBattleUnitColor : _durabilityUnitColor;
            }
        }
    }
}
