/*
 * Shows an error with an optional title, a message and one button, passing each text through the
 * Localizer before display. Init must run before the button is pressed, since it stores the
 * onClose callback that OnClick calls after closing.
 */
using System;
using Extensions;
using UI.Controls;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class ErrorPopup : Popup
    {
        [SerializeField] private GameObject _titleObject;
        [SerializeField] private Text _title;
        [SerializeField] private Text _message;
        [SerializeField] private Text _buttonText;
        [SerializeField] private Button _button;

        [Inject] private readonly Localizer _localizer;

        private Action _onClose;

        /// <summary>
        /// Escape does not close this popup, so onClose runs only from the button click.
        /// </summary>
        public override bool CloseOnEscapePressed => false;

        private void Awake()
        {
            _button.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            // The popup closes before the callback runs, so onClose can open another popup without
            // this one still on screen.
            Close();
            _onClose?.Invoke();
        }

        public void Init(string message, string buttonText, Action onClose = null)
        {
            // Passing an empty title takes the IsNullOrEmpty branch below, which hides the whole
            // title object instead of showing a blank heading.
            Init("", message, buttonText, onClose);
        }

        public void Init(string title, string message, string buttonText, Action onClose = null)
        {
            if (title.IsNullOrEmpty())
                _titleObject.SetActive(false);
            else
            {
                _titleObject.SetActive(true);
                _title.text = _localizer.Convert(title);
            }

            _message.text = _localizer.Convert(message);
            _buttonText.text = _localizer.Convert(buttonText);
            // Each call replaces the previous callback, and a null onClose makes the click only
            // close the popup.
            _onClose = onClose;
        }
    }
}
