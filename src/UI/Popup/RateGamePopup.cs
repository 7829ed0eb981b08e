/*
 * A yes/no rating prompt with an extra "later" choice, which records the player's answer in
 * RateGameService. Yes and No both mark the prompt as no longer needed, and Yes also opens the
 * rating URL. Later and Escape mark it as set aside and close the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class RateGamePopup : YesNoPopup
    {
        [SerializeField] private RateGamePopupUILocales locales;

        [SerializeField] private Text laterText;

        [Inject] private RateGameService _rateGameService;

        /// <summary>
        /// Locale keys are serialized so they can be edited in the inspector, and the values shown
        /// are the defaults.
        /// </summary>
        [System.Serializable]
        private class RateGamePopupUILocales
        {
            public string rateTitleId = "%RATE_TITLE%";
            public string rateMessageId = "%RATE_MESSAGE%";
            public string rateOkId = "%RATE_OK%";
            public string rateNoId = "%RATE_NO%";
            public string rateLaterId = "%RATE_LATER%";
        }

        public void OnLaterButton()
        {
            _rateGameService.SetRateGameIsSetAside();
            Close();
        }

        protected override void OnNoButtonClick()
        {
            _rateGameService.SetRateGameIsNoNeedAnymore();
        }

        protected override void OnYesButtonClick()
        {
            _rateGameService.SetRateGameIsNoNeedAnymore();
            _rateGameService.OpenRateUrl();
        }

        public override void OnEscapePressed()
        {
            OnLaterButton();
        }

        private void Awake()
        {
            // Texts are localized once, in Awake. The "later" label goes through the Localizer
            // singleton, not an injected instance.
            SetTexts(locales.rateTitleId, locales.rateMessageId, locales.rateOkId, locales.rateNoId);
            laterText.text = BehaviourSingleton<Localizer>.Instance.Convert(locales.rateLaterId);
        }
    }
}
