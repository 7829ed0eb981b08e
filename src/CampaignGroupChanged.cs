/// <summary>
/// Event carrying one group id string, fixed at construction.
/// </summary>
public class CampaignGroupChanged : EventManager.IEvent
{
    public CampaignGroupChanged(string groupId)
    {
        GroupId = groupId;
    }

    public string GroupId { get; }
}
