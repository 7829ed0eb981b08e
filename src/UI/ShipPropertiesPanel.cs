/*
 * Writes a ship's blueprint figures into the properties panel's text fields. Every field is
 * overwritten on each SetShip call, so the panel shows only the last ship passed in.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ShipPropertiesPanel : MonoBehaviour
    {
        [SerializeField] private Text _requiredLevel;
        [SerializeField] private Text _slots;
        [SerializeField] private Text _modSlots;
        [SerializeField] private Text _speed;
        [SerializeField] private Text _turnSpeed;

        /// <summary>
        /// Slots excludes mod cells, which the mod slots field shows.
        /// </summary>
        public void SetShip(Ship ship)
        {
            _requiredLevel.text = $"{ship.Blueprint.requiredLevel}";
            // TotalCellsCount includes mod cells, so 10 total cells with 3 mod cells shows 7 here.
            _slots.text = $"{ship.Blueprint.TotalCellsCount - ship.Blueprint.ModCellsCount}";
            _modSlots.text = $"{ship.Blueprint.ModCellsCount}";
            _speed.text = $"{ship.Blueprint.baseMovementSpeed}";
            _turnSpeed.text = $"{ship.Blueprint.baseTurnSpeed}";
        }
    }
}
