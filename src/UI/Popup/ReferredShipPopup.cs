/*
 * Offers a referral ship. On Yes, it checks the current ship slot through ShipService before
 * granting the ship through PurchasesService. Only a Replaceable slot (once the replace popup
 * confirms) and any result not listed in the switch lead to TakeShip. The other results show an
 * explanatory popup instead.
 */
using Data;
using Purchases;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class ReferredShipPopup : YesNoPopup
    {
        [SerializeField] private Image _shipImage;
        [SerializeField] private Text _shipReward;

        [Inject] private PurchasesService _purchasesService;
        [Inject] private Localizer _localizer;
        [Inject] private BlueprintDatabase _blueprintDatabase;
        [Inject] private ShipService _shipService;
        
        private string _shipId;

        public void SetShip(string shipId)
        {
            _shipId = shipId;
            var referralShipBlueprint = _blueprintDatabase.GetBlueprint(shipId);

            if (_shipReward != null)
            {
                _shipReward.text = _localizer.Convert("%SP_SHIP_REWARD%", shipId, referralShipBlueprint.requiredLevel);
            }

            ShipSpriteCache.LoadToImage(_shipId, _shipImage);
        }

        protected override void OnYesButtonClick()
        {
            switch (_shipService.CheckCurrentSlot())
            {
                case CheckSlotResult.Replaceable:
                    // TakeShip is passed as a callback, so the ship is taken only when the replace
                    // popup calls it.
                    _shipService.ShowReplacePopup(TakeShip);
                    break;
                case CheckSlotResult.NonReplaceable:
                // Obtainable shares the non-replaceable branch, so it does not grant the ship
                // here.
                case CheckSlotResult.Obtainable:
                    _shipService.ShowNonReplaceablePopup();
                    break;
                case CheckSlotResult.Locked:
                    _shipService.ShowLockedSlotPopup();
                    break;
                default:
                    TakeShip();
                    break;
            }
        }

        /// <summary>
        /// Uses the _shipId stored by SetShip, so SetShip has to run before Yes is pressed.
        /// </summary>
        private void TakeShip()
        {
            _purchasesService.TakeReferredShip(_shipId);
        }
    }
}
