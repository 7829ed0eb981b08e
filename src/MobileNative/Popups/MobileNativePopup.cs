/*
 * Data for one native popup: title, message, up to three optional buttons and a dismiss action;
 * PopupType defaults to Alert.
 */
using System;

namespace MobileNative.Popups
{
    public class MobileNativePopup
    {
        public MobileNativePopupType PopupType = MobileNativePopupType.Alert;
        public string Title;
        public string Message;
        public string BackButtonConfirmationText;
        public MobileNativePopupButton PositiveButton;
        public MobileNativePopupButton NegativeButton;
        public MobileNativePopupButton NeutralButton;
        public Action DismissAction;
    }
}
