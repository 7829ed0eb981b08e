/*
 * Fetches campaign data, passes the raw reply text to the campaign service to parse, then raises
 * an event asking for campaigns to refresh; errors are ignored.
 */
using Campaign;
using Events;
using Zenject;

namespace Server.Request
{
    public class GetCampaignDataRequest : BaseRequest
    {
        [Inject] private CampaignService _campaignService;
        public override string UrlExtension
        {
            get { return "GetCampaignData"; }
        }

        public override void OnComplete(string result)
        {
            _campaignService.ParseCampaignData(result);
            EventManager.Send(new RefreshCampaignsRequested());
        }

        public override void OnError(string error)
        {
        }
    }
}
