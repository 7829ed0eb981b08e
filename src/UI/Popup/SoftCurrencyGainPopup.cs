/*
 * Currency gain popup that only supplies its own localization id.
 */
namespace UI.Popup
{
    public class SoftCurrencyGainPopup : CurrencyGainPopup<SoftCurrencyGainPopup>
    {
        protected override string LocalizationId => "%CRED_POPUP%";
    }
}
