/*
 * Starts a ship trial in a given slot. The reply is parsed once into a dictionary, and the same
 * map goes first to the trial service and then to the ship service. Response logging is turned off
 * in the constructor and errors are ignored.
 */
using Services;
using Zenject;

namespace Server.Request
{
    public class TryShipRequest : BaseRequest
    {
        [Inject] private ShipTrialService _shipTrialService;
        [Inject] private ShipService _shipService;
        
        public override string UrlExtension => "TryShip";

        public TryShipRequest(string shipTrialId, int slot)
        {
            Parameters[SlotParam] = slot.ToString();
            Parameters[ShipTrialIdParam] = shipTrialId;
            LogResponse = false;
        }

        public override void OnComplete(string result)
        {
            var json = DeserializeDictionary(result);
            _shipTrialService.SetTrialData(json);
            _shipService.SetShips(json);
        }

        public override void OnError(string error)
        {
        }
    }
}
