/*
 * A yes/no popup for buying a galaxy coordinates slot. Start shows the slot cost in the soft and
 * hard cost panels. Yes asks ExchangeService to buy at that cost. On purchase it either buys a
 * slot that keeps the given coordinates or buys a plain slot, then calls the caller's callback
 * with the price.
 */
using Data.Purchases;
using System;
using GalaxyExploration;
using UI.ModuleParameterUpgrade;
using UnityEngine;
using Zenject;

namespace UI.Popup
{
    public class BuySlotAndKeepCoordinatesPopup : YesNoPopup
    {
        [SerializeField] private CostPanel _buySlotSoft;
        [SerializeField] private CostPanel _buySlotHard;

        [Inject] private readonly ExchangeService _exchangeService;
        [Inject] private readonly GalaxyExplorationService _galaxyExplorationService;
        
        private GalacticCoordinatesData _coordinatesData;
        private Action<Price> _onPurchase;

        private void Start()
        {
            var price = _galaxyExplorationService.CalculateSlotCost();
            _buySlotSoft.SetCost(new CostPanel.Configuration(price.Soft));
            _buySlotHard.SetCost(new CostPanel.Configuration(price.Hard));
        }

        public void Setup(GalacticCoordinatesData data, Action<Price> onPurchase)
        {
            _coordinatesData = data;
            _onPurchase = onPurchase;
        }

        protected override void OnYesButtonClick()
        {
            // The cost is calculated again on click instead of reusing the value from Start, so
            // the price charged is the service's current one.
            var price = _galaxyExplorationService.CalculateSlotCost();
            _exchangeService.TryBuy(price, OnPurchase);
        }
        
        private void OnPurchase(Price price)
        {
            // Coordinate data is null when Setup received none or was never called; in that case
            // only a plain slot is purchased.
            if (_coordinatesData != null)
            {
                _galaxyExplorationService.BuySlotAndKeepCoordinates(_coordinatesData.Id);
            }
            else
            {
                _galaxyExplorationService.PurchaseGalaxyCoordinatesSlot();
            }

            _onPurchase?.Invoke(price);
        }
    }
}
