/// <summary>
/// Battle result event with rating, enemy rating, soft and experience gains, and cheater and error
/// flags.
/// </summary>
public class BattleRewardEvent : EventManager.IEvent
{
    public bool Cheater;
    public int EnemyRating;
    public bool Error;
    public long ExperienceGain;
    public int Rating;
    public int SoftGain;
}
