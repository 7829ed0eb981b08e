/*
 * Variant of the ship bonus tile for ship modifications. The id "TopShip" switches to a dedicated
 * image and localized text without any blueprint lookup. Any other id shows the ship root and the
 * full-modification image, then calls the base SetShip, whose SetDescription call dispatches to
 * this class's override.
 */
using Data;
using UnityEngine;

namespace UI.Rewards
{
    public class ShipModificationBonusPanel : ShipBonusPanel
    {
        [SerializeField]
        private GameObject _fullModificationImage = null;
        [SerializeField]
        private GameObject _topShipModificationImage = null;
        [SerializeField]
        private GameObject _shipRoot = null;
        
        public override void SetShip(string shipId)
        {
            // This literal id bypasses the base method entirely, so no blueprint is read for it.
            if (shipId == "TopShip")
            {
                _shipRoot.SetActive(false);
                _fullModificationImage.SetActive(false);
                _topShipModificationImage.SetActive(true);
                Description.text = Localizer.Convert("%MODIFY_TOP_SHIP%");
            }
            else
            {
                _shipRoot.SetActive(true);
                _fullModificationImage.SetActive(true);
                _topShipModificationImage.SetActive(false);
                base.SetShip(shipId);
            }
        }

        protected override void SetDescription(Blueprint blueprint)
        {
            // Example: a blueprint with three mods shows "<full name> + 3".
            Description.text = $"{blueprint.GetLocalizedFullName(" ")} + {blueprint.Mods.Count}";
        }
    }
}
