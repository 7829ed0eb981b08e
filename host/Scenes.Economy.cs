// Host (the engine's part): the player menu's economy parts: the shop button.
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
                         typeof(Monitors.SaleMonitor), typeof(Monitors.ChestsMonitor), typeof(Monitors.ExchangeMonitor),
                         typeof(Monitors.FreeBundleMonitor), typeof(Monitors.ShipTrialMonitor), typeof(SpecialOffers.SpecialOfferMonitor),
                         typeof(Purchases.ReferredShipsMonitor), typeof(DailyQuests.DailyQuestMonitor),
                         typeof(GalaxyExploration.GalaxyExplorationMonitor),
                     })
            {
                Placeholders.Create(monitor, menu.transform);
            }
        }
    }
}
