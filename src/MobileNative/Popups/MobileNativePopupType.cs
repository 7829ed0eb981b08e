/*
 * Native popup kinds; Alert is the only one and MobileNativePopup's default.
 */
namespace MobileNative.Popups
{
    public enum MobileNativePopupType
    {
        Alert,
    }
}
