/*
 * Opens the chest info popup with the stored chest settings when the panel is clicked; if
 * SetChestSettings was never called, the popup receives null.
 */
using Data.SpecialOffer;
using UI.Popup;
using UnityEngine.EventSystems;
using Zenject;

namespace UI.Rewards
{
    using UnityEngine;

    public class ChestBonusPanel : MonoBehaviour, IPointerClickHandler
    {
        [Inject]
        private PopupManager _popupManager;

        private ChestSettings _chestSettings;

        public void SetChestSettings(ChestSettings chestSettings)
        {
            _chestSettings = chestSettings;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _popupManager.ShowChestInfoPopup(_chestSettings);
        }
    }
}
