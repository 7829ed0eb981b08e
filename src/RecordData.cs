/// <summary>
/// Mutable record of one battle's player and enemy statistics. tp starts at 1 instead of the
/// default zero.
/// </summary>
public class RecordData
{
    public int modulesKilled;
    public int modulesLost;
    public bool result;
    public float playerDPS;
    public float enemyDPS;
    public float playerSpeed;
    public float enemySpeed;
    public long playerHP;
    public long enemyHP;
    public long playerMass;
    public long enemyMass;
    public float slotsDestroyed;
    public float dr;
    public int tp = 1;
}
