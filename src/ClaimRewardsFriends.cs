/// <summary>
/// Event carrying a single integer hard reward, fixed at construction.
/// </summary>
public class ClaimRewardsFriends : EventManager.IEvent
{
    public ClaimRewardsFriends(int hardReward)
    {
        HardReward = hardReward;
    }

    public int HardReward { get; }
}
