/*
 * Holds constant slash-separated paths to UI objects, one per button or input field named by the
 * constant. Top-level constants cover the bottom navigation, the buy and build panels and the
 * main-bar tabs. Nested static classes group the paths for the yard screen, the popups and single
 * scenes. Being const, each value is copied into calling code at compile time, so callers in other
 * assemblies must be rebuilt after a change.
 */
namespace IntegrationTests
{
	public static class Buttons
	{
		public const string BuyNewShip = "BuyUI/NormalState/BuyButton";
		public const string SellShip = "BottomNav/SellShipButton";
		public const string EditShip = "BottomNav/EditShipButton";
		public const string Battle = "BottomNav/BattleButton";
		public const string CancelTrial = "BottomNav/CancelTrialButton";
		public const string AcceptEditShip = "BuildUI/EditButtonsPanel/Accept";

		public const string ResearchTab = "MainBar/Research";
		public const string ShipyardTab = "MainBar/Shipyard";

		public static class YardUI
		{
			public const string RightArrow = "YardUI/YardSideNavigation/RightArrow";
			public const string UnlockSlot = "YardUI/UnlockSlotButton";
		}

		public static class Popups
		{
			public const string ModuleInfoPurchase = "StructuralFrame/ControlPanel/BuyButton";
			public const string ModuleInfoClose = "StructuralFrame/ControlPanel/CloseButton";
		}

		public static class RerollScene
		{
			public const string Fight = "Buttons/Fight";
		}

		public static class IntroScene
		{
			public const string GuestLogin = "Canvas/GuestLogin";
		}

		public static class NamePromptScene
		{
			public const string Man = "Group/PortraitMask/Man";
			public const string Confirm = "Group/Panel/Confirm";
			public const string InputField = "Group/Panel/NamePrompt";
		}
	}
}
