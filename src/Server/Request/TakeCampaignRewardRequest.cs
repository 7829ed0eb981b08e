/*
 * Requests a campaign reward for a campaign and reward id pair and hands the deserialized result
 * to the caller's callback. The callback runs only when the result reports Success; otherwise
 * completion does nothing.
 */
using System;
using Campaign;
using Newtonsoft.Json;

namespace Server.Request
{
    public class TakeCampaignRewardRequest : BaseRequest<TakeCampaignRewardResult>
    {
        private readonly Action<TakeCampaignRewardResult> _onComplete;
        public override string UrlExtension => "TakeCampaignReward";

        public override bool NeedsLoadingPopup => true;
        
        public TakeCampaignRewardRequest(string campaignId, string rewardId, Action<TakeCampaignRewardResult> onComplete)
        {
            Parameters["campaignId"] = campaignId;
            Parameters["rewardId"] = rewardId;
            _onComplete = onComplete;
        }

        protected override void OnComplete(TakeCampaignRewardResult response)
        {
            if (response.Success)
            {
                // Invoked without a null check, so callers must supply a callback.
                _onComplete.Invoke(response);
            }
        }
    }
}
