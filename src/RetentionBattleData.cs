/// <summary>
/// Holds one battle's data. ToString joins every field into one readable line, labeling blueprint
/// as eShip.
/// </summary>
public class RetentionBattleData
{
	public int slot;
	public string blueprint;
	public bool result;
	public long rewardXP;
	public long rewardMoney;

	public override string ToString()
	{
		return "slot: " + slot + ", eShip: " + blueprint + ", result: " + result + ", xp: " + rewardXP + ", money: " + rewardMoney;
	}
}
