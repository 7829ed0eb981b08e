/*
 * Fetches currency exchange data and passes it to the exchange service. Whether a loading popup
 * shows is fixed per instance by the constructor and is off for the parameterless form.
 */
using Data.Purchases;
using Zenject;

namespace Server.Request
{
    public class GetExchangeDataRequest : BaseRequest<ExchangeData>
    {
        [Inject] private ExchangeService _exchangeService;

        public override string UrlExtension
        {
            get { return "GetExchangeData"; }
        }

        public override bool NeedsLoadingPopup { get; }

        public GetExchangeDataRequest() : this(false)
        {
            
        }

        public GetExchangeDataRequest(bool showLoadingPopup)
        {
            NeedsLoadingPopup = showLoadingPopup;
        }

        protected override void OnComplete(ExchangeData response)
        {
            _exchangeService.UpdateData(response);
        }
    }
}
