/*
 * Confirmation popup with a title, an optional message and yes/no buttons, each with a callback
 * and a virtual hook. Flags choose whether each button closes the popup and whether a generic
 * close or the back button counts as "no".
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

namespace UI.Popup
{
    public class YesNoPopup : Popup
    {
        [SerializeField] private Text m_titleText;
        [SerializeField] private Text m_messageText;
        [SerializeField] private Text m_okButtonText;
        [SerializeField] private Text m_noButtonText;

        private Action _yesCallback;
        private Action _noCallback;
        
        public bool CloseMeansNo { get; set; } = false;
        public bool BackButtonMeansNo { get; set; } = true;
        public bool CloseOnYes { get; set; } = true;
        public bool CloseOnNo { get; set; } = true;

        public void SetTexts(string titleId, string messageId, string okId, string noId)
        {
            SetLocalizedTexts(Localizer.Instance.Convert(titleId), Localizer.Instance.Convert(messageId),
                Localizer.Instance.Convert(okId), Localizer.Instance.Convert(noId));
        }

        public void SetLocalizedTexts(string title, string message, string ok, string no)
        {
            m_titleText.text = title;
            // An empty or null message hides the message label instead of showing blank text.
            if (string.IsNullOrEmpty(message))
            {
                m_messageText.gameObject.SetActive(false);
            }
            else
            {
                m_messageText.text = message;
                m_messageText.gameObject.SetActive(true);
            }
            m_okButtonText.text = ok;
            m_noButtonText.text = no;
        }

        public void SetCallbacks(Action yesCallback, Action noCallback)
        {
            _noCallback = noCallback;
            _yesCallback = yesCallback;
        }

        /// <summary>
        /// The callback runs first, then the subclass hook, then the optional close.
        /// </summary>
        public void OnYesButton()
        {
            _yesCallback?.Invoke();
            OnYesButtonClick();
            // Calls base.Close directly so it does not go back through the overridden Close.
            if (CloseOnYes) base.Close();
        }

        public void OnNoButton()
        {
            _noCallback?.Invoke();
            OnNoButtonClick();
            if (CloseOnNo) base.Close();
        }

        /// <summary>
        /// With CloseMeansNo, closing runs the whole "no" path, including the no callback.
        /// </summary>
        public override void Close()
        {
            if (CloseMeansNo)
            {
                OnNoButton();
            }
            else
            {
                base.Close();
            }
        }

        /// <summary>
        /// By default, escape or back counts as pressing "no".
        /// </summary>
        public override void OnEscapePressed()
        {
            if (BackButtonMeansNo)
            {
                OnNoButton();
            }
            else
            {
                base.OnEscapePressed();
            }
        }

        protected virtual void OnYesButtonClick()
        {
            
        }
        
        protected virtual void OnNoButtonClick()
        {
        }
    }
}
