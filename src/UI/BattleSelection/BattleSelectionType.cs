/*
 * Kinds of battle the player can choose; None means no choice made.
 */
namespace UI.BattleSelection
{
	public enum BattleSelectionType
	{
		None,
		Arena,
		Class
	}
}
