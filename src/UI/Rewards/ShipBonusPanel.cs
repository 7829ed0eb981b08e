/*
 * Bonus tile for a reward ship. It looks up the blueprint by id and shows its icon, tinted with
 * the configured main ship icon color, plus a localized description with the full name and
 * required level. SetShip and SetDescription are virtual, so a subclass can change the text or
 * handle special ids.
 */
using Data;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Rewards
{
    public class ShipBonusPanel : MonoBehaviour
    {
        [SerializeField]
        protected Text Description = null;
        [SerializeField]
        protected Image ShipImage = null;
        [Inject]
        protected readonly Localizer Localizer = null;
        [Inject]
        private readonly BlueprintDatabase _blueprintDatabase;
        [Inject]
        private readonly Settings _settings;

        public virtual void SetShip(string shipId)
        {
            Blueprint blueprint = _blueprintDatabase.GetBlueprint(shipId);
            SetDescription(blueprint);
            ShipImage.sprite = blueprint.Icon;
            ShipImage.color = _settings.VisualSettings.Ship.IconMainColor;
        }

        protected virtual void SetDescription(Blueprint blueprint)
        {
            // The localization key receives the full name and then the required level as format
            // arguments.
            Description.text = Localizer.Convert("%SP_SHIP_REWARD%", blueprint.GetLocalizedFullName(" "),
                blueprint.requiredLevel);
        }
    }
}
