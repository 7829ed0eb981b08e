/*
 * An information popup for a referral ship. It shows the ship sprite and a localized reward line,
 * and when closed it can move the ship image toward a given screen point.
 */
using Data;
using UI.Tweens;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class ReferredShipInfoPopup : Popup
    {
        [SerializeField] private Image _shipImage;
        [SerializeField] private Text _shipReward;
        [SerializeField] private MoveToTween _shipMoving;

        [Inject] private Localizer _localizer;
        [Inject] private BlueprintDatabase _blueprintDatabase;
        [Inject] private PopupManager _popupManager;

        private string _shipId;
        private Vector3 _shipWaypoint;
        private bool _needToMoveShip = false;

        public void SetShip(string shipId, Transform shipWaypoint = null)
        {
            // The waypoint is turned into screen coordinates right away, so moving that Transform
            // later does not change the target. Without a waypoint, closing leaves the ship image
            // where it is.
            if (shipWaypoint != null)
            {
                _shipWaypoint = PointerHelper.GetScreenCoordinatesOfCenter(shipWaypoint);
                _needToMoveShip = true;
            }

            _shipId = shipId;
            var referralShipBlueprint = _blueprintDatabase.GetBlueprint(shipId);

            if (_shipReward != null)
            {
                // The reward key is formatted with the ship id and the blueprint's required level.
                _shipReward.text = _localizer.Convert("%SP_SHIP_REWARD%", shipId, referralShipBlueprint.requiredLevel);
            }

            ShipSpriteCache.LoadToImage(_shipId, _shipImage);
        }

        public override void Close()
        {
            base.Close();
            if (_needToMoveShip)
            {
                // The image is reparented under the popup manager, keeping its world position, so
                // it moves there rather than under the closed popup.
                _shipMoving.transform.SetParent(_popupManager.transform, true);
                _shipMoving.MoveTo(_shipWaypoint);
            }
        }
    }
}
