/*
 * A loading overlay that is shown by activating its object and moving it to the end of its sibling
 * list, which draws it above those siblings. It can carry a cancel callback; the cancel button is
 * visible only while a callback is set, and hiding the popup clears the callback. Escape goes
 * through the same cancel path.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class LoadingPopup : Popup
    {
        [SerializeField] private Button _cancelButton;

        private Action _onCancel;
        
        public bool IsOpened => gameObject.activeSelf;
        public void Show()
        {
            GetComponent<RectTransform>().SetAsLastSibling();
            gameObject.SetActive(true);
        }

        public void ShowCancelable(Action onCancel)
        {
            if (onCancel != null)
            {
                // The stored action hides the popup before calling onCancel, so the callback can
                // show another popup without this overlay covering it.
                _onCancel = () =>
                {
                    Hide();
                    onCancel();
                };
            }

            // The callback is stored before Show, because OnEnable reads it to decide whether the
            // cancel button is visible.
            Show();
        }

        public void Hide()
        {
            // Unity's null check skips the call once this component has been destroyed.
            if (this != null)
                gameObject.SetActive(false);
        }

        private void Awake()
        {
            _cancelButton.onClick.AddListener(OnCancelClick);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _cancelButton.gameObject.SetActive(_onCancel != null);
        }

        protected override void OnDisableInternal()
        {
            // Clearing here makes the next plain Show non-cancelable, with no stale callback from
            // an earlier call.
            _onCancel = null;
        }

        private void OnCancelClick()
        {
            _onCancel?.Invoke();
        }

        public override void OnEscapePressed()
        {
            // Escape is the same as the cancel button and does nothing when no callback is set.
            OnCancelClick();
        }
    }
}
