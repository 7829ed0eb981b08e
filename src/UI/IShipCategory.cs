/*
 * Contract for a ship category that reports availability, reacts to clicks and can be
 * reinitialised.
 */
namespace UI
{
	public interface IShipCategory
	{
		bool IsAvailable { get; }
		void OnClick();
		void ReInit();
	}
}
