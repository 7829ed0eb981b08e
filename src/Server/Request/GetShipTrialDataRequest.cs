/*
 * Fetches ship trial data with response logging off and passes the trial data to the trial
 * service. The cheat subclass keeps that handling but targets a reset endpoint, so the trial data
 * it gets back is applied the same way.
 */
using Data;
using Server.Response;
using Services;
using Zenject;

namespace Server.Request
{
    public class GetShipTrialDataRequest : BaseRequest<ShipTrialDataResponse>
    {
        [Inject] private ShipTrialService _shipTrialService;
        public override string UrlExtension
        {
            get { return "GetShipTrialData"; }
        }

        public override bool LogResponse => false;

        protected override void OnComplete(ShipTrialDataResponse response)
        {
            _shipTrialService.SetTrialData(response.TrialData);
        }
    }

    public class CheatResetShipTrialsRequest : GetShipTrialDataRequest
    {
        public override string UrlExtension
        {
            get { return "CheatResetShipTrials"; }
        }
    }
}
