/*
 * Pays to refill scanner energy behind a loading popup, applies the returned currency and galaxy
 * exploration data, raises an energy-restored event, then reports the hard cost to both tracking
 * systems.
 */
using Data;
using Events;
using Server.Response;
using Zenject;

namespace Server.Request
{
    public class RestoreScannerEnergyRequest : BaseRequest<RestoreScannerEnergyResponse>
    {
        [Inject] private readonly PlayerData _playerData;
        [Inject] private readonly PlayerService _playerService;
        
        public override string UrlExtension
        {
            get { return "RestoreScannerEnergy"; }
        }

        public override bool NeedsLoadingPopup { get { return true; } }

        protected override void OnComplete(RestoreScannerEnergyResponse response)
        {
            // Negated so the price holds the amount charged; its Hard part goes to the tracker and
            // the whole price to currency-use tracking.
            var price = -_playerService.ApplyCurrencyResponse(response.Currency);
            _playerData.GalaxyExplorationData = response.Data;
            
            EventManager.Send(new ScannerEnergyRestoredEvent());
            
            TrackerManager.Create(TrackEventName.TE_ScanRechargeCelestium)
                .AddAttribute("CelestiumCost", price.Hard)
                .AddCurrentLevel()
                .Flush();

            BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("RestoreScannerEnergy", price, "");
        }
    }
}
