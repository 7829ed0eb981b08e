/*
 * Wires a link button that opens the tutorial URL from settings when one is configured, and a
 * button that closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Extensions;

namespace UI.Popup
{
    public class ShipBuildsTutorialPopup : Popup
    {
        [SerializeField] Button _linkButton;
        [SerializeField] Button _closeButton;

        [Inject] Settings _settings;

        void Awake()
        {
            _linkButton.onClick.AddListener(OnLinkClicked);
            _closeButton.onClick.AddListener(Close);
        }


        void OnLinkClicked()
        {
            // An empty or missing link makes the button do nothing instead of opening an empty
            // URL.
            if (_settings.ShipBuildsTutorialLink.IsNullOrEmpty() == false)
            {
                Application.OpenURL(_settings.ShipBuildsTutorialLink);
            }
        }
    }
}
