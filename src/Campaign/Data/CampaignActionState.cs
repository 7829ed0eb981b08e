/*
 * Three states of a campaign action, in the order Unavailable, Available, Completed.
 */
namespace Campaign.Data
{
    public enum CampaignActionState
    {
        Unavailable,
        Available,
        Completed,
    }
}
