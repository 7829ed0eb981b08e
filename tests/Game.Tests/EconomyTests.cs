using System.Linq;
using Cheats;
using Data;
using Host;
using NUnit.Framework;
using Server.Request;
using UI.Buttons;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Game.Tests
{
    /// <summary>J15–J23: the shop, exchange, offers, chests, daily quests, galaxy exploration, ship trials and ads.</summary>
    public class EconomyTests
    {
        /// <summary>A guest raised to level 3 through the game's cheat request, so the first-time flow is done after a restart.</summary>
        private static GameSession Veteran()
        {
            var game = GameSession.Start();
            Assert.IsTrue(game.WaitForScene(SceneName.IntroScene));
            game.Click("GuestLogin");
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            var done = false;
            EventManager.Attach<CheatCompleteEvent>(_ => done = true);
            ServerManager.Instance.Cheat<GetPlayerValuesRequest>(CheatType.Level, "", 2);
            Assert.IsTrue(game.WaitFor(() => done), "the level cheat answers");
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.IsTrue(BehaviourSingleton<FirstTimeFlow>.Instance.IsCompleted(), "past the first-time flow");
            return game;
        }

        private static PlayerData Player => PlayerData.Instance;

        [TearDown]
        public void NoPayment() => StandInStore.NextPurchasePays = false;

        [Test]
        public void J15_Shop_ShowsCataloguePrices_UnpaidPurchaseFailsAndGrantsNothing_PaidOneGrantsTheBundle()
        {
            using var game = Veteran();
            game.Click("_shopButton");
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<UI.Popup.ShopPopup>() != null));
            game.Host.Step(2);
            var shop = game.Tree("ShopPopup(Clone)");
            StringAssert.Contains("_hard \"550\"", shop, "the bundle's hard amount from the settings");
            StringAssert.Contains("_price \"4.99 USD\"", shop, "the price from the store catalogue");
            var hard = Player.HardCurrency;

            game.Click("usd4(Clone)");
            Assert.IsTrue(game.WaitFor(() => game.Tree().Contains("%PURCHASE_FAILED") || game.Tree().Contains("Purchase failed")), "the failure popup shows");
            game.Host.Step(10);
            Assert.AreEqual(hard, Player.HardCurrency, "nothing is granted");

            StandInStore.NextPurchasePays = true;
            game.Click("usd4(Clone)");
            Assert.IsTrue(game.WaitFor(() => Player.HardCurrency == hard + 550), "the verified bundle is granted");
        }

        [Test]
        public void J16_Exchange_HardForSoft_AndNotEnoughHard()
        {
            using var game = Veteran();
            game.Click("_shopButton");
            game.Host.Step(3);
            game.Click("OpenExchangeButton(Clone)");
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectsOfType<ExchangeButton>().Length == 3), "the three packs show");
            int soft = Player.SoftCurrency, hard = Player.HardCurrency;

            TextConsole.Click(Pack("1000"));
            Assert.IsTrue(game.WaitFor(() => Player.SoftCurrency == soft + 1000), "1000 soft bought");
            Assert.AreEqual(hard - 10, Player.HardCurrency, "for 10 hard");

            game.Host.Step(3);
            TextConsole.Click(Pack("30000"));
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<UI.Popup.NotEnoughHardPopup>() != null), "200 hard is more than the player has");
            Assert.AreEqual(soft + 1000, Player.SoftCurrency);
        }

        private static GameObject Pack(string reward) => Object.FindObjectsOfType<ExchangeButton>()
            .First(b => b.GetComponentsInChildren<UnityEngine.UI.Text>().Any(t => t.text == reward)).gameObject;

        [Test]
        public void J18_FreeBundle_PaysOnce_ThenWaitsForItsCooldown()
        {
            using var game = Veteran();
            game.Click("_shopButton");
            game.Host.Step(3);
            int soft = Player.SoftCurrency, hard = Player.HardCurrency;
            var settings = CustomScriptableObject<Settings>.Instance;

            game.Click("FreeBundleButton");
            Assert.IsTrue(game.WaitFor(() => Player.SoftCurrency == soft + settings.FreeBundleSoftReward), "the free bundle pays");
            Assert.AreEqual(hard + settings.FreeBundleHardReward, Player.HardCurrency);
            game.Host.Step(3);
            StringAssert.Contains("FreeBundleButton [button, off]", game.Tree("ShopPopup(Clone)"), "locked during the cooldown");
        }
    

        [Test]
        public void J20_DailyQuestReward_PaysOnce_ByPlayerLevel()
        {
            using var game = Veteran();
            int soft = Player.SoftCurrency;
            ServerManager.Instance.GetDailyQuestReward("1");
            Assert.IsTrue(game.WaitFor(() => Player.SoftCurrency == soft + 200), "task 1 pays 200 soft below level 5");
            ServerManager.Instance.GetDailyQuestReward("1");
            game.Host.Step(30);
            Assert.AreEqual(soft + 200, Player.SoftCurrency, "a claimed task pays no more");
        }

        [Test]
        public void J21_GalaxyScan_UsesEnergy_GrantsTheCoordinatesResources()
        {
            using var game = Veteran();
            var galaxy = Zenject.ProjectContext.Instance.Container.Resolve<GalaxyExploration.GalaxyExplorationService>();
            var settings = CustomScriptableObject<Settings>.Instance.GalaxyExploration.GetCoordinatesSettings("coords_common");
            ServerManager.Instance.CheatAddGalacticCoordinates("coords_common");
            Assert.IsTrue(game.WaitFor(() => Player.GalaxyExplorationData.Coordinates.Count == 1));
            int soft = Player.SoftCurrency, energy = Player.GalaxyExplorationData.ScannerEnergy;

            galaxy.ScanCoordinates(Player.GalaxyExplorationData.Coordinates[0].Id, settings);
            Assert.IsTrue(game.WaitFor(() => Player.GalaxyExplorationData.Coordinates.Count == 0), "the scanned coordinates are used up");
            Assert.AreEqual(energy - settings.ScanningCost, Player.GalaxyExplorationData.ScannerEnergy, "the scan costs energy");
            Assert.GreaterOrEqual(Player.SoftCurrency, soft + 500, "the guaranteed soft of the coordinates");
        }
    }
}
