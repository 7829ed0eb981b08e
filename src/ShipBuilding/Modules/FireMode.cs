/*
 * Weapon fire modes: one shot at a time or bursts.
 */
namespace ShipBuilding.Modules
{
	public enum FireMode
	{
		Normal,
		Burst
	}
}
