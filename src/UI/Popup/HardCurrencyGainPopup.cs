
/*
 * Hard-currency variant of CurrencyGainPopup that supplies only its own localization id.
 */
namespace UI.Popup
{
    public class HardCurrencyGainPopup : CurrencyGainPopup<HardCurrencyGainPopup>
    {
        protected override string LocalizationId => "%CELE_POPUP%";
    }
}
