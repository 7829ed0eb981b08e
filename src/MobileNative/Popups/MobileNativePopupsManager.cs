using UnityEngine;

namespace MobileNative.Popups
{
    /// <summary>
    /// Shows a popup through the platform's native dialog plug-in; buttons are added positive,
    /// negative, neutral, and a button without text is left out.
    /// </summary>
    public class MobileNativePopupsManager : MonoBehaviour
    {
        public void ShowPopup(MobileNativePopup popup)
        {
            if (popup == null)
            {
                return;
            }

            var nativePopup = new MNPopup(popup.Title, popup.Message);
            AddButton(nativePopup, popup.PositiveButton);
            AddButton(nativePopup, popup.NegativeButton);
            AddButton(nativePopup, popup.NeutralButton);
            nativePopup.AddDismissListener(() => popup.DismissAction?.Invoke());
            nativePopup.Show();
        }

        private void AddButton(MNPopup nativePopup, MobileNativePopupButton button)
        {
            if (button == null || string.IsNullOrEmpty(button.Text))
            {
                return;
            }

            nativePopup.AddAction(button.Text, () => button.Action?.Invoke());
        }
    }
}
