/*
 * Unlocks a tech module, optionally restricted to hard currency. On success it records the unlock,
 * works out what was spent, reports that through one of two analytics paths and then stores the
 * new balances. The spent price is the gap between the player's current balances and the new
 * balances in the response, so it must be computed before those balances are overwritten. The
 * black-market flag only chooses the analytics path; it is not sent with the request.
 */
using System;
using Data;
using Data.Purchases;
using Extensions;
using Server.Response;
using Zenject;

namespace Server.Request
{
    public class UnlockTechRequest : BaseRequest<UnlockTechResponse>
    {
        private readonly Action _onSuccess;
        private readonly string _module;
        private readonly bool _blackMarket;

        [Inject] private PlayerData _player;

        public UnlockTechRequest(string module, bool onlyHard, bool blackMarket, Action onSuccess = null)
        {
            _onSuccess = onSuccess;
            _module = module;
            _blackMarket = blackMarket;
            Parameters["tech"] = module;
            
            if (onlyHard)
            {
                // Added only when true; otherwise the request carries no onlyHard entry.
                Parameters["onlyHard"] = true.ToString();
            }
        }

        public override string UrlExtension => "UnlockTech";

        public override bool NeedsLoadingPopup => true;
        
        protected override void OnComplete(UnlockTechResponse response)
        {
            _player.AddTechUnlocks(response.Tech);
            int newSoft = response.NewSoftValue;
            int newHard = response.NewHardValue;
            // Computed from the old balances, e.g. soft 1000 to 700 and hard 50 to 50 gives
            // Price(300, 0); storing the new balances first would make both parts 0.
            var price = new Price(_player.SoftCurrency - newSoft, _player.HardCurrency - newHard);
            
            if (_blackMarket)
            {
                SendBlackMarketEvents(price);
            }
            else
            {
                SendTechTreeEvents(price);
            }
            _player.SoftCurrency = newSoft;
            _player.HardCurrency = newHard;
            _onSuccess?.Invoke();
        }

        private void SendTechTreeEvents(Price price)
        {
            var trackerManager = TrackerManager.Instance;
            trackerManager.PrepareEvent(TrackEventName.TE_BuyTechMixed);
            trackerManager.AddEventAttribute("Tech", _module);
            trackerManager.AddEventAttribute("CreditsCost", price.Soft);
            trackerManager.AddEventAttribute("CelestiumCost", price.Hard);
            trackerManager.AddCurrentLevel();
            trackerManager.FlushPreparedEvent();
        }

        /// <summary>
        /// Unlike the tech-tree path, black-market buys are also reported as currency use, flagged
        /// as hard when any celestium was spent.
        /// </summary>
        private void SendBlackMarketEvents(Price price)
        {
            var trackerManager = TrackerManager.Instance;
            trackerManager.PrepareEvent(TrackEventName.TE_BlackMarketBuy);
            trackerManager.AddEventAttribute("PurchaseName", _module);
            trackerManager.AddEventAttribute("CreditsCost", price.Soft);
            trackerManager.AddEventAttribute("CelestiumCost", price.Hard);
            trackerManager.AddCurrentLevel();
            trackerManager.FlushPreparedEvent();
            AnalyticsManager.Instance.TrackCurrencyUse("TechPurchase", price, _module, price.Hard > 0);
        }
    }
}
