/*
 * Sells ship schemes by id and, on the typed response, replaces the player's scheme data, applies
 * the returned currency and reports the exchange to analytics. The scheme count is read before the
 * stored scheme data is overwritten by the response, so the reported count comes from the state
 * before the sale was applied.
 */
using Data;
using Data.Purchases;
using Server.Response;
using Zenject;

namespace Server.Request
{
    public class SellShipSchemesRequest : BaseRequest<SellShipSchemesResponse>
    {
        [Inject] private readonly SchemeService _schemeService;
        [Inject] private readonly PlayerService _playerService;
        [Inject] private readonly PlayerData _playerData;
        
        private readonly string _schemeId;
        
        public SellShipSchemesRequest(string id)
        {
            Parameters["id"] = id;
            _schemeId = id;
        }
        
        public override string UrlExtension => "SellShipSchemes";

        public override bool NeedsLoadingPopup => true;

        protected override void OnComplete(SellShipSchemesResponse response)
        {
            long count = _schemeService.GetSchemeCount(_schemeId);
            _playerData.ShipSchemes = response.SchemesData;
            // The returned Price serves both as the credit reward attribute and as the amount for
            // currency accrual tracking.
            Price rewardPrice = _playerService.ApplyCurrencyResponse(response.Currency);
            
            // SendAnalytics
            TrackerManager
                .Create(TrackEventName.TE_SchemaCreditsExchange)
                .AddAttribute("SchemaName", _schemeId)
                .AddAttribute("SchemaCount", count)
                .AddAttribute("RewardCredits", rewardPrice.Soft)
                .AddCurrentLevel()
                .Flush();
            AnalyticsManager.Instance.TrackCurrencyAccrual(rewardPrice, false);
        }
    }
}
