/*
 * Base for timed popups that announce a currency gain. Setup formats the amount with dot grouping,
 * colors it and inserts it into the subclass's localized message. The self-typed parameter T lets
 * Setup return the concrete popup type for chaining.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Zenject;
using Sequence = DG.Tweening.Sequence;

namespace UI.Popup
{
    public abstract class CurrencyGainPopup<T> : TimeoutPopup where T : CurrencyGainPopup<T>
    {
        [SerializeField] private Color _currencyColor = Color.white;
		[SerializeField] private Text _message;
		
		[Inject] private readonly Localizer _localizer;
        
        protected abstract string LocalizationId { get; }

        internal T Setup(long value)
        {
            string coloredValue = StringUtil.GetColoredString(StringUtil.DotFormat(value), _currencyColor);
            _message.text =  _localizer.Convert(LocalizationId, coloredValue);
            // The cast holds as long as each subclass passes itself as T.
            return (T)this;
        }
    }
}
