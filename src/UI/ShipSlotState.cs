/*
 * States of a ship slot; Undefined is the zero value, so an unset field reads as Undefined.
 */
namespace UI
{
	public enum ShipSlotState
	{
		Undefined,
		Locked,
		Empty,
		Ship
	}
}
