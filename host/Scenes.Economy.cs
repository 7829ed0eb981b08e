// Host (the engine's part): the player menu's economy parts: the shop button, the monitors, the rewarded video, offer wall, try-ship, cancel-trial, special offer, free offer, chest, free repair, referred ship, daily task and galaxy scanner buttons.
using UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void AddEconomyParts(PlayerMenu menu, ShipyardUI shipyard)
        {
            Placeholders.Get<UnityEngine.UI.Button>(menu, "_shopButton").onClick.AddPersistentListener(menu, nameof(UI.PlayerMenu.GoToShop));
            // The monitors that ask the server, once the player is logged in.
            foreach (var monitor in new[]
                     {
                         typeof(Monitors.ChestsMonitor), typeof(Monitors.ExchangeMonitor),
                         typeof(Monitors.FreeBundleMonitor), typeof(Monitors.ShipTrialMonitor), typeof(SpecialOffers.SpecialOfferMonitor),
                         typeof(Purchases.ReferredShipsMonitor), typeof(DailyQuests.DailyQuestMonitor),
                         typeof(GalaxyExploration.GalaxyExplorationMonitor),
                     })
            {
                Placeholders.Create(monitor, menu.transform);
            }
            // The rewarded video button and the offer wall button (J23).
            Placeholders.Create<ShowRewardVideo>(menu.transform, name: "RewardVideoButton");
            Placeholders.Create<OfferWallButton>(menu.transform, name: "OfferWallButton");
            // Ship trials (J22): the try button of the menu and the yard's cancel button.
            Placeholders.Create<TryShipButton>(menu.transform, name: "TryShipButton");
            Place(Placeholders.Create<UI.Buttons.CancelTrialButton>(shipyard.transform.Find("YardUI/BottomNav"), name: "CancelTrialButton"), 250f, 80f);
            // Special offers (J17): the menu's offer button.
            Placeholders.Create<UI.SpecialOffers.SpecialOfferButton>(menu.transform, name: "SpecialOfferButton");
            Placeholders.Create<global::Assets.Scripts.UI.SpecialOfferChestButton>(menu.transform, name: "SpecialOfferChestButton");
            // Galaxy exploration (J21): the scanner's button.
            Placeholders.Create<UI.Buttons.GalaxyCoordinatesScannerButton>(menu.transform, name: "GalaxyScannerButton");
            // The daily tasks (J20).
            Placeholders.Create<ShowButtonDailyQuest>(menu.transform, name: "DailyQuestButton");
            // Free offers and their chests (J18).
            Placeholders.Create<UI.Controls.FreeOfferButton>(menu.transform, name: "FreeOfferButton");
            Placeholders.Create<UI.Controls.FreeOfferChestButton>(menu.transform, name: "FreeOfferChestButton");
            // A chest's free repairs: with the instant repair, in the yard's repair view that shows while a repair runs.
            var repairView = Placeholders.Get<UnityEngine.GameObject>(shipyard.GetComponentInChildren<RepairTimer>(true), "_container");
            Placeholders.Create<UI.Controls.FreeRepairButton>(repairView.transform, name: "FreeRepairButton");
            // Referred ships (J19): bought ships waiting for the player's level or a free slot.
            Placeholders.Create<UI.Controls.ReferredShipTakeButton>(menu.transform, name: "ReferredShipTakeButton");
        }
    }

}
