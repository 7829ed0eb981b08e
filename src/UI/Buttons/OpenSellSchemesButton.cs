/*
 * Opens the sell schemes popup through the popup manager on each click, passing null as the popup
 * argument.
 */
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Buttons
{
    public class OpenSellSchemesButton : MonoBehaviour
    {
        [SerializeField] private Button _button;

        [Inject] private PopupManager _popupManager;

        private void Awake()
        {
            _button.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            _popupManager.CreatePopup<SellSchemesPopup>(null);
        }
    }
}
