/*
 * Carries a mission id together with its campaign id and campaign group id; the values can only be
 * set through the constructor.
 */
namespace Campaign
{
    public struct MissionInfo
    {
        public MissionInfo(string missionId, string campaignId, string campaignGroupId)
        {
            MissionId = missionId;
            CampaignId = campaignId;
            CampaignGroupId = campaignGroupId;
        }
        
        public string MissionId { get; private set; }
        public string CampaignId { get; private set; }
        public string CampaignGroupId { get; private set; }
    }
}
