/*
 * Buys a galaxy exploration slot behind a loading popup, optionally tied to a coordinates id. On
 * success the returned exploration data replaces the player's, the currency response is applied, a
 * slot-purchased event is raised, and the cost is reported to both tracking systems.
 */
using Data;
using Data.Purchases;
using Events.Purchase;
using GalaxyExploration;
using Server.Response;
using Zenject;

namespace Server.Request
{
    public class BuySlotAndKeepCoordinatesRequest : BaseRequest<BuyGalaxySlotResponse>
    {
        [Inject] private PlayerData _playerData;
        [Inject] private PlayerService _playerService;
        
        public override bool NeedsLoadingPopup { get { return true; } }

        public override string UrlExtension
        {
            get { return "BuySlotAndKeepCoordinates"; }
        }

        public BuySlotAndKeepCoordinatesRequest(long id)
        {
            Parameters["coordinatesId"] = id.ToString();
        }

        /// <summary>
        /// Builds the request with no coordinatesId parameter at all.
        /// </summary>
        public BuySlotAndKeepCoordinatesRequest()
        {
        }

        protected override void OnComplete(BuyGalaxySlotResponse response)
        {
            _playerData.GalaxyExplorationData = response.Data;
            var price = _playerService.ApplyCurrencyResponse(response.Currency);

            EventManager.Send(new GalaxyCoordinatesSlotPurchasedEvent());
            // The value returned by ApplyCurrencyResponse is negated here and passed on as the
            // purchase price.
            SendAnalytics(-price);
        }

        private void SendAnalytics(Price price)
        {
            TrackerManager.Create(TrackEventName.TE_SlotLootboxPurchase)
                .AddAttribute("CreditsCost", price.Soft)
                .AddAttribute("CelestiumCost", price.Hard)
                .AddCurrentLevel()
                .Flush();

            // Read after OnComplete stored the new exploration data, so the count already includes
            // the slot just bought.
            var galaxySlots = _playerData.GalaxyExplorationData.PurchasedSlotsCount.ToString();
            BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("SlotLootboxPurchase",
                price, galaxySlots);
        }
    }
}
