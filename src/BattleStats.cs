/// <summary>
/// Plain record of one battle: outcome, opponent, the player's level and experience before it,
/// rating before and after, and gains.
/// </summary>
public class BattleStats
{
    public bool Victory;
    public bool IsMission;
    public string OpponentName;
    public string KillBlow;
    public string Tip;
    public int OldPlayerLevel;
    public long OldPlayerExperience;
    public long ExperienceGained;
    public int OldPlayerRating;
    public int NewPlayerRating;
    public int EnemyRating;
    public int SoftGained;
}
