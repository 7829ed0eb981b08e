/*
 * Shipyard tab types with a tab contract that can be switched on and off; None is the zero value.
 */
namespace UI
{
	public enum ShipyardTabType
	{
		None,
		Yard,
		Build,
		Buy,
		Mods,
		BattleSelection,
	}

	public interface IShipyardTab
	{
		ShipyardTabType Type { get; }

		void SetActive(bool isActive);
	}
}
