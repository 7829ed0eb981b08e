/*
 * Works out which sales and referred ships the player can use right now and raises events with the
 * results. Sales come from the injected settings, filtered by server time, player level and
 * conversion data. Referred ships come from player data, filtered by the level set on the matching
 * purchase settings. Taking a ship goes through the server, and the taken event fires only in its
 * callback. Chest lookups for the inherited chest service also resolve through the purchase
 * settings by bundle id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Purchases;
using Data.SpecialOffer;
using Services;
using Zenject;

namespace Purchases
{
    public class PurchasesService : AbstractChestsService
    {
        /// <summary>
        /// The events start with empty delegates, so Invoke never meets a null delegate when nobody
        /// has subscribed.
        /// </summary>
        public event Action<IEnumerable<string>> ReferredShipAvailable = delegate(IEnumerable<string> bundleIds) {  };
        public event Action<string> ReferredShipTaken = delegate(string bundleId) {  };
        public event Action<List<SaleSettings>> SalesUpdated = delegate(List<SaleSettings> sales) {  };

        [Inject] private PlayerData _playerData;
        [Inject] private ServerManager _serverManager;
        [Inject] private Settings _settings;

        public void UpdateSales()
        {
            List<SaleSettings> availableSales = GetAvailableSales();
            SalesUpdated.Invoke(availableSales);
        }

        public PurchaseOnSaleSettings GetAvailableSaleForPurchase(string bundleId)
        {
            // Picks the first sale, in settings order, that lists this bundle, then the first
            // matching entry inside it. It returns null when no available sale has the bundle.
            SaleSettings availableSale = GetAvailableSales().FirstOrDefault(x => x.PurchasesOnSale.Exists(p => p.OriginalBundleId == bundleId));
            return availableSale?.PurchasesOnSale.FirstOrDefault(p => p.OriginalBundleId == bundleId);
        }

        public List<SaleSettings> GetAvailableSales()
        {
            var currentTime = _playerData.ServerTime;
            // A sale counts only strictly after its start and while elapsed time is below its
            // duration. For example, with start 1000 and duration 500, server time 1200 qualifies,
            // but 1000 and 1500 do not.
            return _settings.Sales
                .Where(x =>
                    x.Enabled && 
                    currentTime > x.TimeOfStart && 
                    currentTime - x.TimeOfStart < x.AvailableTime &&
                    _playerData.PlayerLevel >= x.RequiredLevel &&
                    x.ConversionFilters.Check(_playerData.ConversionData))
                .ToList();
        }
        
        public void CheckAvailableReferredShips()
        {
            var referredShips = GetAvailableReferredShips();
            ReferredShipAvailable.Invoke(referredShips.Select(x => x.Id));
        }

        public void TakeReferredShip(string shipId)
        {
            // The ship id is checked against the currently available list, so a ship that is
            // unknown or above the player's level never reaches the server.
            if (GetAvailableReferredShips().Any(x=> x.Id == shipId))
            {
                _serverManager.TakeReferredShip(shipId, () =>
                {
                    ReferredShipTaken.Invoke(shipId);
                });
            }
        }

        public List<Data.ReferredItems.ReferredShip> GetAvailableReferredShips()
        {
            if (_playerData.ReferredShips.Ships.Count == 0)
            {
                return new List<Data.ReferredItems.ReferredShip>();
            }
            
            return _playerData.ReferredShips.Ships.Where(x =>
            {
                // A ship whose bundle has no purchase settings is always offered. One with
                // settings is offered once the player level reaches its required level.
                PurchaseSettings purchaseSettings = Settings.Instance.Purchases.FirstOrDefault(y => y.BundleId == x.BundleId);
                if (purchaseSettings == null)
                {
                    return true;
                }
                return purchaseSettings.ShipRequiredLevel <= _playerData.PlayerLevel;
            }).ToList();
        }

        public override ChestSettings GetChestSettings(ChestData chestData)
        {
            PurchaseSettings settingsForBundle =
                Settings.Instance.Purchases.FirstOrDefault(x => x.BundleId == chestData.BundleId);

            if (settingsForBundle != null)
            {
                return settingsForBundle.ChestSettings;
            }

            // A chest whose bundle has no purchase settings is an error here, not a null result.
            throw new Exception("Chest settings " + chestData.BundleId + " not exists");
        }

        protected override List<ChestData> GetChestsData()
        {
            // The inherited chest logic reads and changes the player's purchase chests through
            // this list.
            return _playerData.Purchases.Chests;
        }
    }
}
