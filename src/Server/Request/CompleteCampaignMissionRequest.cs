/*
 * Reports a campaign mission result (campaign, mission, slot and win flag) to the server and hands
 * the campaign data from the reply to the caller's callback; errors are ignored.
 */
using Campaign.Data;
using Newtonsoft.Json;
using Serializer;
using Server.Response;
using System;

namespace Server.Request
{
    public class CompleteCampaignMissionRequest : BaseRequest
    {
        private readonly Action<CampaignData> _onComplete;

        public CompleteCampaignMissionRequest(string campaignId, string missionId, int slot, bool win, Action<CampaignData> onComplete)
        {
            Parameters["campaignId"] = campaignId;
            Parameters["missionId"] = missionId;
            Parameters["win"] = win.ToString();
            Parameters[SlotParam] = slot.ToString();
            _onComplete = onComplete;
        }

        public override string UrlExtension
        {
            get { return "CompleteCampaignMission"; }
        }

        public override void OnComplete(string result)
        {
            var response = CustomSerializer.Deserialize<CompleteCampaignMissionResponse>(result);
            // Invoked without a null check, so the callback given to the constructor must not be
            // null.
            _onComplete.Invoke(response.CampaignData);
        }

        public override void OnError(string error)
        {
        }
    }
}
