/*
 * Generic yes/no dialog. Callers set the texts, either as localization ids or as ready-made
 * strings, and the callbacks. Each button runs the caller's callback, then the subclass hook, then
 * closes unless CloseOnYes or CloseOnNo is false. CloseMeansNo and BackButtonMeansNo send Close
 * and the escape key down the No path.
 */
using UI.Icons;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

namespace UI.Popup
{
    public class ConfirmationPopup : Popup    
    {
        /// <summary>
        /// When true, every Close call goes through the No path, so the no callback also fires.
        /// </summary>
        public bool CloseMeansNo { get; set; } = false;
       
        /// <summary>
        /// Defaults to true, so escape runs the No path unless a caller changes it.
        /// </summary>
        public bool BackButtonMeansNo { get; set; } = true;
        public bool CloseOnYes{ get; set; } = true;
        public bool CloseOnNo { get; set; } = true;
        [SerializeField] private Text _messageText;
        [SerializeField] private Text _okButtonText;
        [SerializeField] private Text _noButtonText;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private Button _yesButton;

        private System.Action _yesCallback;
        private System.Action _noCallback;

        private void Awake()
        {
            _cancelButton.onClick.AddListener(OnCancelButton);
            _yesButton.onClick.AddListener(OnYesButton);
        }

        /// <summary>
        /// Converts each id through the localizer, then hands the results to SetLocalizedTexts.
        /// </summary>
        public void SetTexts(string messageId, string okId, string noId)
        {
            SetLocalizedTexts
            (
                Localizer.Instance.Convert(messageId),
                Localizer.Instance.Convert(okId),
                Localizer.Instance.Convert(noId)
            );
        }

        public void SetLocalizedTexts(string message, string ok, string no)
        {
            // A null or empty message hides the message label entirely and leaves only the
            // buttons.
            if (string.IsNullOrEmpty(message))
            {
                _messageText.gameObject.SetActive(false);
            }
            else
            {
                _messageText.text = message;
                _messageText.gameObject.SetActive(true);
            }
            _okButtonText.text = ok;
            _noButtonText.text = no;
        }

        public void SetCallbacks(System.Action yesCallback, System.Action noCallback)
        {
            _noCallback = noCallback;
            _yesCallback = yesCallback;
        }

        /// <summary>
        /// Calls base.Close rather than the override, so CloseMeansNo can't also trigger the No
        /// path after a Yes.
        /// </summary>
        private void OnYesButton()
        {
            _yesCallback?.Invoke();
            OnYesButtonClick();
            if(CloseOnYes)
                base.Close();
        }

        /// <summary>
        /// Calls base.Close directly, because going through the override would call back into this
        /// method without end when CloseMeansNo is true.
        /// </summary>
        private void OnCancelButton()
        {
            _noCallback?.Invoke();
            OnNoButtonClick();
            if(CloseOnNo)
                base.Close();
        }

        public override void Close()
        {
            if (CloseMeansNo)
                OnCancelButton();
            else
                base.Close();
        }

        public override void OnEscapePressed()
        {
            if (BackButtonMeansNo)
            {
                OnCancelButton();
            }
            else
            {
                base.OnEscapePressed();
            }
        }

        /// <summary>
        /// Empty hooks for subclasses; they run after the caller's callbacks.
        /// </summary>
        protected virtual void OnYesButtonClick()
        {

        }
        
        protected virtual void OnNoButtonClick()
        {

        }
    }
}
