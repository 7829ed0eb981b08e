/*
 * Cancels a ship trial in a slot and feeds the one returned dictionary to both the trial service
 * and the ship service, so trial state and ships are refreshed from the same reply.
 */
using Serializer;
using Server.Response;
using Services;
using Zenject;

namespace Server.Request
{
    public class CancelShipTrialRequest : BaseRequest
    {
        [Inject] private ShipTrialService _shipTrialService;
        [Inject] private ShipService _shipService;
        public override string UrlExtension {  get { return "CancelShipTrial"; } }

        public CancelShipTrialRequest(string shipTrialId,int slot)
        {
            Parameters[SlotParam] = slot.ToString();
            // A null trial id is sent as an empty string rather than leaving the parameter unset.
            Parameters[ShipTrialIdParam] = shipTrialId ?? string.Empty;
            LogResponse = false;
        }

        public override void OnComplete(string result)
        {
            var response = DeserializeDictionary(result);
            _shipTrialService.SetTrialData(response);
            _shipService.SetShips(response);
        }

        public override void OnError(string error)
        {
        }
    }
}
