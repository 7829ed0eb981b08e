/*
 * Popup that cannot be dismissed with escape and whose button opens the platform store listing for
 * this application.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class UpdateRequiredPopup : Popup
    {
        [SerializeField]
        private Button _button;

        public override bool CloseOnEscapePressed => false;

        private void Awake()
        {
            _button.onClick.AddListener(OnClick);
        }

        /// <summary>
        /// Builds the store URI from Application.identifier; the popup stays open afterwards.
        /// </summary>
        private void OnClick()
        {
            Application.OpenURL("market://details?id=" + Application.identifier);
        }
    }
}
