/*
 * Holds startup until the player accepts the current terms-of-use version read from
 * RemoteSettings. The step is skipped when terms are disabled remotely or the stored accepted
 * version already equals the remote version code. Otherwise a native popup is shown with three
 * choices. Accept stores the version and completes the step. Show opens the terms URL, or shows
 * the popup again when no URL is set. Dismiss quits the application. _popupShown keeps the popup
 * from stacking. OnApplicationPause shows it again when the app resumes while acceptance is still
 * pending, for example after returning from the opened URL.
 */
using Data;
using MobileNative.Popups;
using UnityEngine;
using Utils.Localization;
using Zenject;

namespace Operations
{
    public class ValidateTermsOfUseOperation : AbstractOperation
    {
        private const string TermsOfUseVersionCodeKey = "TermsOfUse.VersionCode";
        private const string TermsOfUseEnabledKey = "TermsOfUse.Enabled";
        private const string TermsOfUseTextsKey = "TermsOfUse.Texts";
        private const string TermsOfUseUrlKey = "TermsOfUse.URL";

        [Inject]
        private readonly Localizer _localizer;

        [Inject]
        private readonly PlayerData _playerData;

        [Inject]
        private readonly MobileNativePopupsManager _mobileNativePopupsManager;

        /// <summary>
        /// True while the popup is on screen; every button handler clears it.
        /// </summary>
        private bool _popupShown;

        public void AcceptTermsOfUse()
        {
            // Storing the remote version code makes the next start skip the popup until that code
            // changes.
            _playerData.TermsOfUseVersion = RemoteSettings.GetInt(TermsOfUseVersionCodeKey);
            CompleteOperation();

            _popupShown = false;
        }

        protected override void StartOperationInternal()
        {
            if (!RemoteSettings.GetBool(TermsOfUseEnabledKey) ||
                _playerData.TermsOfUseVersion == RemoteSettings.GetInt(TermsOfUseVersionCodeKey))
            {
                CompleteOperation();
                return;
            }

            ShowPopup();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // pauseStatus false means the app resumed. IsStarted is cleared on completion, so an
            // accepted step never shows again.
            if (IsStarted && !IsCompleted && !pauseStatus)
            {
                ShowPopup();
            }
        }

        private void ShowTermsOfUse()
        {
            var url = RemoteSettings.GetString(TermsOfUseUrlKey);
            // A missing or empty URL has nothing to open, so the popup is cleared and shown again.
            if (string.IsNullOrEmpty(url))
            {
                _popupShown = false;
                ShowPopup();
                return;
            }
            
            Application.OpenURL(url);

            // Cleared so that the resume handler can show the popup again when the player returns.
            _popupShown = false;
        }

        private void DismissTermsOfUse()
        {
            // Application.Quit does nothing in the Editor, so the flag is still cleared to allow
            // the popup to show again.
            Application.Quit();
            
            _popupShown = false;
        }

        private void ShowPopup()
        {
            // Stops a second popup from opening over one already shown.
            if (_popupShown)
                return;
            
            // The active locale is upper-cased and appended, so the locale "en" reads texts from
            // "TermsOfUse.TextsEN".
            var key = GetLocalizedTextsKey();
            var hasKey = RemoteSettings.HasKey(key);

            TermsOfUse termsOfUse = new TermsOfUse();
            if (hasKey)
            {
                var serializedTexts = RemoteSettings.GetString(key);
                termsOfUse = Serializer.CustomSerializer.Deserialize<TermsOfUse>(serializedTexts);
            }

            // When the remote key exists, all four texts come from the deserialized entry;
            // otherwise they all come from local localization.
            var title = hasKey ? termsOfUse.Title : _localizer.Convert("%TERMS_TITLE%");
            var message = hasKey ? termsOfUse.Message : _localizer.Convert("%TERMS_MESSAGE%");
            var confirmText = hasKey ? termsOfUse.ConfirmText : _localizer.Convert("%TERMS_CONFIRM%");
            var showText = hasKey ? termsOfUse.ShowMeText : _localizer.Convert("%TERMS_SHOW%");
            ShowAndroidNativePopup(title, message, confirmText, showText);

            _popupShown = true;
        }

        private void ShowAndroidNativePopup(string title, string message, string confirmText, string showText)
        {
            // An alert whose positive, neutral and dismiss actions go to accept, show terms and
            // quit.
            var popup = new MobileNativePopup()
            {
                PopupType = MobileNativePopupType.Alert,
                Title = title,
                Message = message,
                BackButtonConfirmationText = _localizer.Convert("%BACK_BUTTON_CONFIRMATION%"),
                PositiveButton = new MobileNativePopupButton()
                {
                    Text = confirmText,
                    Action = AcceptTermsOfUse
                },
                NeutralButton = new MobileNativePopupButton()
                {
                    Text = showText,
                    Action = ShowTermsOfUse
                },
                DismissAction = DismissTermsOfUse
            };
            _mobileNativePopupsManager.ShowPopup(popup);
        }

        private void ShowNativePopup(string title, string message, string confirmText, string showText)
        {
            // Wires the same three callbacks onto an MNPopup: the first action accepts, the second
            // opens the terms and dismissing quits.
            var nativePopup = new MNPopup(title, message);
            nativePopup.AddAction(confirmText, AcceptTermsOfUse);
            nativePopup.AddAction(showText, ShowTermsOfUse);
            nativePopup.AddDismissListener(DismissTermsOfUse);
            nativePopup.Show();
        }

        private string GetLocalizedTextsKey()
        {
            return TermsOfUseTextsKey + _localizer.GetActiveLocale().ToUpper();
        }
    }
}
