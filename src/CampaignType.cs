/// <summary>
/// Campaign guide ids for CampaignService.ShowCampaignGuideIfNeed; A is the first guide, shown from
/// the shipyard.
/// </summary>
public static class CampaignType
{
    public const int A = 1;
}
