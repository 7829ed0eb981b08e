/*
 * Buys an FFA ship into a slot behind a loading popup, then applies the returned balances, adds
 * the blueprint to the player's FFA ships, and reports the spend before the optional callback.
 */
using System;
using Data;
using Server.Response;
using Serializer;
using Zenject;

namespace Server.Request
{
    public class PurchaseFFAShipRequest : BaseRequest
    {
        [Inject] private PlayerData _player;
        
        private readonly Action _onSuccess;
        private readonly string _blueprint;
        
        public PurchaseFFAShipRequest(string blueprint, int slot, Action onSuccess)
        {
            Parameters[SlotParam] = slot.ToString();
            Parameters["bp"] = blueprint;
            _onSuccess = onSuccess;
            _blueprint = blueprint;
        }

        public override string UrlExtension
        {
            get { return "PurchaseFFAShip"; }
        }

        public override bool NeedsLoadingPopup { get { return true; } }

        public override void OnComplete(string result)
        {
            var response = CustomSerializer.Deserialize<PurchaseFFAShipResponse>(result);
            // Both deltas use the balances held before the overwrite below; e.g. hard 200 held and
            // 150 returned gives usedHard 50.
            var gainedSoft = response.NewSoftValue - _player.SoftCurrency;
            var usedHard = _player.HardCurrency - response.NewHardValue;
            _player.SoftCurrency = response.NewSoftValue;
            _player.HardCurrency = response.NewHardValue;
            _player.FfaShips.Add(_blueprint);
            // The last argument is true only when some hard currency was spent.
            BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("FFAPurchase", usedHard, gainedSoft, _blueprint, usedHard > 0);
            _onSuccess?.Invoke();
        }

        public override void OnError(string error)
        {
        }
    }
}
