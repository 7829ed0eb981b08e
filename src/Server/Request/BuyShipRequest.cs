/*
 * Asks the server to buy a ship from a blueprint into a slot, optionally as a locked purchase. On
 * success it copies the returned soft and hard balances onto the player, fires the first-time
 * flow's ship-bought callback, and asks the server manager to reload ships so the purchase shows
 * up.
 */
using Data;
using Events;
using Extensions;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Serializer;
using Server.Response;
using Zenject;

namespace Server.Request
{
    public class BuyShipRequest : BaseRequest
    {
        [Inject] private PlayerData _player;
        [Inject] private FirstTimeFlow _firstTimeFlow;
        [Inject] private ServerManager _serverManager;

        public override string UrlExtension
        {
            get { return "BuyShip"; }
        }

        public BuyShipRequest(string blueprint, int slot, bool buyLocked)
        {
            Parameters["data"] = blueprint;
            Parameters[SlotParam] = slot.ToString();

            // The locked key is only sent when requested; otherwise it is absent from the
            // parameters.
            if (buyLocked)
            {
                Parameters["locked"] = true.ToString();
            }
        }

        public override void OnComplete(string result)
        {
            var response = Deserialize<BuyShipResponse>(result);
            _player.SoftCurrency = response.NewSoftValue;
            _player.HardCurrency = response.NewHardValue;

            _firstTimeFlow.data.OnShipBought?.Invoke();
            _serverManager.LoadShips();
        }

        public override void OnError(string error)
        {
        }
    }
}
