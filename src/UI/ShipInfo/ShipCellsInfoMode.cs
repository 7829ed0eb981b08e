/*
 * Whether ship cell info shows only the current cells or all of them.
 */
namespace UI.ShipInfo
{
	public enum ShipCellsInfoMode
	{
		Current,
		All
	}
}
