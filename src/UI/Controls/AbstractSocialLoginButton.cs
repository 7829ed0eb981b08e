/*
 * Base class for buttons that start a social-network login; subclasses supply the login type and
 * the SocialLogin call. A click first shows a confirmation popup. Confirming sets the logging-in
 * flag, shows a loading popup, closes the configured popup, sends a tracking event and calls
 * SocialLogin. The SocialLoginEvent handler then clears the flag, hides the loader and reports
 * failures.
 */
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public abstract class AbstractSocialLoginButton : MonoBehaviour
    {
        [SerializeField] private Popup.Popup _popup;
        [SerializeField] private bool _destroyIfLoggedIn;
        [Inject] protected ServerManager ServerManager;
        [Inject] private PopupManager _popupManager;
        private Button _thisButton;
        private bool _isLoggingIn;
        private bool _warningPopupShown;

        protected abstract Server.LoginType Type { get; }
        private void Awake()
        {
            // With _destroyIfLoggedIn set, the button removes itself when the current login
            // already uses this type, and it skips subscribing.
            if (_destroyIfLoggedIn && ServerManager.GetLoginType() == Type)
            {
                Destroy(gameObject);
                return;
            }
            _thisButton = GetComponent<Button>();
            _thisButton.onClick.AddListener(OnClick);
            EventManager.Attach<SocialLoginEvent>(OnLoginCompleted);
        }

        private void OnDestroy()
        {
            EventManager.Detach<SocialLoginEvent>(OnLoginCompleted);
        }

        private void OnClick()
        {
            // Ignores clicks while this button or the server manager is logging in, or while the
            // confirmation popup is open.
            if (_isLoggingIn || ServerManager.IsLoginInProgress || _warningPopupShown)
                return;
            
            _warningPopupShown = true;
            _popupManager.ShowYesNoPopup("", "%SOCIAL_LOGIN_TIP%", "%OK%", "%CANCEL%", () =>
            {
                _isLoggingIn = true;
                _popupManager.ShowLoadPopup();
                if (_popup != null)
                    _popup.Close();
                BehaviourSingleton<TrackerManager>.Instance.SendEventUnique(TrackEventName.TE_SocialEnter, "SocialNet", TypeName);
                SocialLogin();
                // The popup flag is cleared in both answers so the button can be clicked again.
                _warningPopupShown = false;
            }, () => {
                if (_popup != null)
                    _popup.Close();
                _warningPopupShown = false;
            }, true, false);
        }

        protected abstract void SocialLogin();

        protected virtual string TypeName => Type.ToString();

        private void OnLoginCompleted(SocialLoginEvent e)
        {
            _isLoggingIn = false;
            _popupManager.HideLoadPopup();
            // A cancelled login ends quietly; only a failure that was not a cancel shows the error
            // popup.
            if (e.Success == false && e.Canceled == false)
            {
                _popupManager.ShowOkPopup("%LOGIN_FAILED%", "%LOGIN_FAILED_MESSAGE%", "%OK%");
            }
        }
    }
}
