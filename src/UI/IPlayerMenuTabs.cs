using System;

namespace UI
{
	/// <summary>
	/// Each tab is a distinct bit, so several tabs fit into one value; for example Shipyard | Tech
	/// is 1 + 8 = 9.
	/// </summary>
	[Flags]
	public enum PlayerMenuTabType
	{
		Shipyard = 1 << 0,
		Ffa = 1 << 1,
		FfaBattle = 1 << 2,
		Tech = 1 << 3,
		Campaign = 1 << 4,
		Social = 1 << 5,
		Options = 1 << 6,
		Profile = 1 << 7
	}

	/// <summary>
	/// Contract for a player menu tab that reports its type and can be shown or hidden.
	/// </summary>
	public interface IPlayerMenuTab
	{
		PlayerMenuTabType Type { get; }

		void SetActive(bool isActive);
	}
}
