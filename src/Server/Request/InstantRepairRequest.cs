/*
 * Pays for an instant repair of a slot's ship, sending the expected price and an optional free
 * flag. On success it replaces the player's purchases and free offers, applies the currency,
 * reports the repair under the ship id, then runs the optional callback.
 */
using System;
using Data;
using Server.Response;
using Zenject;

namespace Server.Request
{
    public class InstantRepairRequest : BaseRequest<InstantRepairResponse>
    {
        [Inject] private readonly PlayerData _player;
        [Inject] private readonly PlayerService _playerService;

        public override string UrlExtension
        {
            get { return "InstantRepair"; }
        }

        public override bool NeedsLoadingPopup { get { return true; } }
        private readonly string _shipId;
        private readonly Action _onComplete;

        public InstantRepairRequest(int slot, string shipId, int price, bool forFree = false, Action onComplete = null)
        {
            Parameters[SlotParam] = slot.ToString();
            Parameters["price"] = price.ToString();
            if (forFree)
            {
                // The forFree key is only sent when true; otherwise it is left out.
                Parameters["forFree"] = true.ToString();
            }
            
            _shipId = shipId;
            _onComplete = onComplete;
        }

        protected override void OnComplete(InstantRepairResponse response)
        {
            _player.Purchases = response.Purchases;
            _player.FreeOffersData = response.FreeOffers;
            var price = _playerService.ApplyCurrencyResponse(response.Currency);
            // The ApplyCurrencyResponse result is negated and reported as the repair's cost; the
            // ship id is kept only to label this.
            BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("Repair", -price, _shipId);
            _onComplete?.Invoke();
        }
    }
}
