/*
 * A popup with two buttons: the close button closes it, and the link button opens the tutorial
 * link from the injected settings in the system browser.
 */
using Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Popup
{
    public class AffectedAreasTutorialPopup : global::UI.Popup.Popup
    {
        [SerializeField] private Button _linkButton;
        [SerializeField] private Button _closeButton;

        [Inject] private Settings _settings;

        private void Awake()
        {
            _linkButton.onClick.AddListener(OnLinkClicked);
            _closeButton.onClick.AddListener(Close);
        }
        
        private void OnLinkClicked()
        {
            // A null or empty link makes the click do nothing.
            if (!_settings.AffectedAreasTutorialLink.IsNullOrEmpty())
            {
                Application.OpenURL(_settings.AffectedAreasTutorialLink);
            }
        }
    }
}
