/*
 * Shows a newly unlocked ship blueprint's image and localized name, and records its bpName under
 * the "NewShip" PlayerPrefs key.
 */
using Data;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class BlueprintUnlockPopup : global::UI.Popup.Popup
    {
        [SerializeField] private Text _shipName;
        [SerializeField] private Image _shipImage;

        public void SetBlueprint(Blueprint blueprint)
        {
            // Stays false while this popup is set up and is set back to true in Close.
            BattleResultPopup.isReadyToEscapeWindow = false;

            ShipSpriteCache.LoadToImage(blueprint.name, _shipImage);

            _shipName.text = blueprint.GetLocalizedFullName();
            
            PlayerPrefs.SetString("NewShip", blueprint.bpName);
        }
        public override void Close()
        {
            BattleResultPopup.isReadyToEscapeWindow = true;
            base.Close();
        }
    }
}
