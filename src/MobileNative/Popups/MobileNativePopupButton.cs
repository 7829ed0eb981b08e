/*
 * A popup button: its label text and the action run when it is pressed.
 */
using System;

namespace MobileNative.Popups
{
    public class MobileNativePopupButton
    {
        public string Text;
        public Action Action;
    }
}
