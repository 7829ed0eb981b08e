/*
 * Shows a shipyard slot's name and parameters in one of three states: a ship, a locked slot or an
 * empty slot. Each setter stores the ship and state, then redraws the name and the parameter
 * panel. For locked or empty slots, the name becomes a localized label and the parameters are
 * hidden. The cells line shows either the ship's current cell count or the blueprint's total, each
 * in its own color. Move positions the panel vertically.
 */
using System;
using UI.Icons;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.ShipInfo
{
    public class ShipInfoPanel : MonoBehaviour
    {
        [SerializeField]
        private Text _shipName;
        
        [SerializeField]
        private GameObject _parametersPanel;
        
        [SerializeField]
        private Text _level;
        
        [SerializeField]
        private Text _cells;
        
        [SerializeField]
        private Text _speed;
        
        [SerializeField]
        private Text _turn;
        
        [SerializeField]
        private Color _currentCellsInfoColor;
        
        [SerializeField]
        private Color _allCellsInfoColor;

        [SerializeField]
        private RectTransform _transform;

        [Inject]
        private readonly Settings _settings;
        
        [Inject]
        private readonly Localizer _localizer;
        
        private const string SlotEmptyLocalizationKey = "%SLOT_EMPTY%";
        private const string SlotLockedLocalizationKey = "%SLOT_LOCKED%";
        
        private Ship _ship;
        private ShipSlotState _slotState;
        private ShipCellsInfoMode _cellsInfoMode;

        public void SetShip(Ship value)
        {
            _ship = value;
            _slotState = ShipSlotState.Ship;
            UpdateContent();
        }

        public void SetLockedSlotState()
        {
            _ship = null;
            _slotState = ShipSlotState.Locked;
            UpdateContent();
        }
        
        public void SetEmptySlotState()
        {
            _ship = null;
            _slotState = ShipSlotState.Empty;
            UpdateContent();
        }

        public void SetShipCellsInfoMode(ShipCellsInfoMode mode)
        {
            // Redundant redraws are skipped. A mode set while no ship is shown is still stored,
            // and the next SetShip applies it through UpdateShipParameterPanel.
            if (_cellsInfoMode == mode)
            {
                return;
            }

            _cellsInfoMode = mode;
            UpdateCellsInfo();
        }

        public void Move(float positionY)
        {
            // X is always reset to 0; only the anchored Y comes from the caller.
            _transform.anchoredPosition = new Vector2(0, positionY);
        }

        private void UpdateContent()
        {
            UpdateShipName();
            UpdateShipParameterPanel();
        }

        private string GetColoredShipName()
        {
            // Builds "class - full name" from the blueprint. This needs _ship to be set, which
            // only the Ship state guarantees.
            var blueprint = _ship.Blueprint;
            return blueprint.GetLocalizedClassName() + " - " + blueprint.GetLocalizedFullName();
        }

        private void UpdateShipName()
        {
            switch (_slotState)
            {
                case ShipSlotState.Ship:
                    _shipName.text = GetColoredShipName();
                    break;
                case ShipSlotState.Locked:
                    _shipName.text = _localizer.Convert(SlotLockedLocalizationKey);
                    break;
                case ShipSlotState.Empty:
                    _shipName.text = _localizer.Convert(SlotEmptyLocalizationKey);
                    break;
                // Any other state clears the name.
                default:
                    _shipName.text = "";
                    break;
            }
        }

        private void UpdateShipParameterPanel()
        {
            // Visibility follows whether a ship is set. The locked and empty setters clear _ship,
            // so both hide the parameters.
            _parametersPanel.SetActive(_ship != null);
            if (_ship == null)
            {
                return;
            }

            _level.text = $"{_ship.Blueprint.requiredLevel}";
            // The "0.##" format keeps up to two decimals and drops trailing zeros, so 5.5 shows
            // "5.5" and 3.456 shows "3.46".
            _speed.text = $"{_ship.Blueprint.baseMovementSpeed:0.##}";
            _turn.text = $"{_ship.Blueprint.baseTurnSpeed:0.##}";
            UpdateCellsInfo();
        }

        private void UpdateCellsInfo()
        {
            if (_ship == null)
            {
                return;
            }
            
            // Any mode other than Current or All leaves the cells text and color unchanged.
            switch (_cellsInfoMode)
            {
                case ShipCellsInfoMode.Current:
                    _cells.text = $"{_ship.GetCurrentCellsCount()}";
                    _cells.color = _currentCellsInfoColor;
                    break;
                case ShipCellsInfoMode.All:
                    _cells.text = $"{_ship.Blueprint.TotalCellsCount}";
                    _cells.color = _allCellsInfoColor;
                    break;
            }
        }
    }
}
