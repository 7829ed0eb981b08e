using UnityEngine;

namespace MobileNative.Popups
{
    /// <summary>
    /// Shows a popup through the platform's native dialog plug-in; buttons are added positive,
    /// negative, neutral, and a button without text is left out.
    /// </summary>
    public class MobileNativePopupsManager : MonoBehaviour
    {
        public MobileNativePopup CurrentPopup { get; private set; }

        public void ShowPopup(MobileNativePopup popup)
        {
            if (popup == null)
            {
                return;
            }

            CurrentPopup = popup;

            var nativePopup = new MNPopup(popup.Title, popup.Message);
            AddButton(nativePopup, popup, popup.PositiveButton);
            AddButton(nativePopup, popup, popup.NegativeButton);
            AddButton(nativePopup, popup, popup.NeutralButton);
            nativePopup.AddDismissListener(() =>
            {
                Close(popup);
                popup.DismissAction?.Invoke();
            });
            nativePopup.Show();
        }

        private void AddButton(MNPopup nativePopup, MobileNativePopup popup, MobileNativePopupButton button)
        {
            if (button == null || string.IsNullOrEmpty(button.Text))
            {
                return;
            }

            nativePopup.AddAction(button.Text, () =>
            {
                Close(popup);
                button.Action?.Invoke();
            });
        }

        private void Close(MobileNativePopup popup)
        {
            if (CurrentPopup == popup)
            {
                CurrentPopup = null;
            }
        }
    }
}
