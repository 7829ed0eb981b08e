using System;
using System.Linq;
using Cheats;
using Data;
using NUnit.Framework;
using Server.Request;
using UI;
using UnityEngine;
using Input = UnityEngine.Input;

namespace Game.Tests
{
    /// <summary>J4–J8: the shipyard, building, variants, buying and research, slots and repair, tech and modules.</summary>
    public class ShipyardTests
    {
        /// <summary>A player past the first-time flow: guest login, then the game's cheat path raises the
        /// level to 3 (players from level 3 skip the flow) and gives currency; a restart loads it.</summary>
        internal static GameSession StartVeteran(int soft = 100000, int hard = 10000)
        {
            // The yard's last shown slot is static: a new process starts at slot 0.
            typeof(ShipyardUI).GetField("_lastSlot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0);
            var game = GameSession.Start();
            Assert.IsTrue(game.WaitForScene(SceneName.IntroScene));
            game.Click("GuestLogin");
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Cheat(game, CheatType.Level, 2);
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Cheat(game, CheatType.Soft, soft - PlayerData.Instance.SoftCurrency);
            Cheat(game, CheatType.Hard, hard - PlayerData.Instance.HardCurrency);
            return game;
        }

        internal static void Cheat(GameSession game, CheatType type, int value, string id = "")
        {
            var done = false;
            Action<CheatCompleteEvent> handler = e => done = true;
            EventManager.Attach(handler);
            BehaviourSingleton<ServerManager>.Instance.Cheat<GetPlayerValuesRequest>(type, id, value);
            Assert.IsTrue(game.WaitFor(() => done), "cheat " + type);
            EventManager.Detach(handler);
        }

        internal static void BuyShip(GameSession game, ShipClass shipClass)
        {
            game.Click("_buyShipButton");
            game.Click("Category" + shipClass + "/_button");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Buy && UI.Doors.Instance.IsOpen));
            game.Click("_buyButton");
        }

        internal static void Unlock(GameSession game, params string[] modules)
        {
            foreach (var module in modules)
            {
                var done = false;
                BehaviourSingleton<ServerManager>.Instance.UnlockTech(module, false, false, () => done = true);
                Assert.IsTrue(game.WaitFor(() => done), module);
            }
        }

        private static Shipyard Yard => UnityEngine.Object.FindObjectOfType<Shipyard>();
        private static Ship EditedShip => ShipyardUI.Instance.CurrentSlot.Main;
        private static int Modules => EditedShip.GetShipSaveData().Cells.Count;
        private static string Helper => Host.Placeholders.Get<UnityEngine.UI.Text>(Resources.FindObjectsOfTypeAll<BuildHelper>().First(), "_text").text;

        /// <summary>A veteran with a Drone in slot 0 and four modules unlocked, in build mode.</summary>
        private static GameSession StartBuilding()
        {
            var game = StartVeteran();
            BuyShip(game, ShipClass.Fighter);
            Assert.IsTrue(game.WaitFor(() => Yard.GetSlotData(0) != null && UI.Doors.Instance.IsOpen));
            Unlock(game, "Ballistic1x1", "Reactor1x1", "Engine1x1", "Armor1x1");
            Assert.IsTrue(game.WaitFor(() => game.Tree("Shipyard").Contains("m_editButton [button]")));
            game.Click("m_editButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.IsBuildMode && GameObject.Find("Armor1x1") != null));
            return game;
        }

        private static void Drag(GameSession game, string from, string to, float hold = 0f) => Host.TextConsole.Drag(game.Host, Host.TextConsole.Find(from), Host.TextConsole.Find(to), hold);

        private static void Tap(GameSession game, string cell) => Drag(game, cell, cell);

        [Test]
        public void J4_BuildAShip_FaultsShownThenAValidDesignIsSavedAndComesBackAfterARestart()
        {
            using var game = StartBuilding();
            Drag(game, "Ballistic1x1", "Cell1_2");
            Assert.AreEqual(1, Modules, "the gun is on the grid");

            game.Click("_acceptButton");
            StringAssert.Contains("needs a reactor", Helper, "NoPower shown");
            Assert.IsTrue(ShipyardUI.Instance.IsBuildMode, "a faulty design is not saved");
            Assert.AreEqual(0, Yard.GetSlotData(0).CurrentBuildData.Main.Cells.Count);

            Drag(game, "Engine1x1", "Cell1_0");
            Drag(game, "Reactor1x1", "Cell1_1");
            Drag(game, "Armor1x1", "Cell0_1");
            foreach (var cell in new[] { "Cell2_1", "Cell1_3", "Cell1_4" })
            {
                Tap(game, cell); // a tap repeats the last module
            }
            Assert.AreEqual(7, Modules, "every cell filled");
            Drag(game, "Cell1_4", "m_editButton", hold: 0.5f); // held and dragged off the ship: removed
            Assert.AreEqual(6, Modules);
            game.Click("_undoButton");
            Assert.AreEqual(7, Modules, "undo puts it back");

            game.Click("_acceptButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Yard), "accepted: back in the yard");
            Assert.AreEqual(7, Yard.GetSlotData(0).CurrentBuildData.Main.Cells.Count);

            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.AreEqual(7, Yard.GetSlotData(0).CurrentBuildData.Main.Cells.Count, "the saved design comes back");
            Assert.IsTrue(Yard.CurrentShipReadyStatus == Shipyard.SlotReadyStatus.Ready);
        }

        [Test]
        public void Placement_MissingAndOccupiedCells_EachFault_AndUndoDepth()
        {
            using var game = StartBuilding();
            Drag(game, "Armor1x1", "Cell0_0");
            Assert.AreEqual(0, Modules, "no module on a missing cell");
            Drag(game, "Engine1x1", "Cell1_1");
            Assert.AreEqual(0, Modules, "an engine needs an engine cell");
            Drag(game, "Ballistic1x1", "Cell1_2");
            Drag(game, "Armor1x1", "Cell1_2");
            Assert.AreEqual("Armor1x1", EditedShip.GetCell(new IntVector2(1, 2)).Module.name, "a module dropped on another replaces it");

            game.Click("_acceptButton");
            foreach (var text in new[] { "needs a weapon", "needs a reactor", "needs an engine", "fill every cell" })
            {
                StringAssert.Contains(text, Helper.ToLowerInvariant());
            }

            game.Click("_undoButton");
            StringAssert.StartsWith("Ballistic1x1", EditedShip.GetCell(new IntVector2(1, 2)).Module.name, "undo restores the replaced module");
            foreach (var cell in new[] { "Cell0_1", "Cell2_1", "Cell1_3", "Cell1_4", "Cell1_1", "Cell1_0" })
            {
                Tap(game, cell);
            }
            Assert.AreEqual(6, Modules, "the engine cell takes no armor");
            for (var i = 0; i < 8; i++)
            {
                game.Click("_undoButton");
            }
            Assert.AreEqual(1, Modules, "five steps of undo at most");
        }

        [Test]
        public void J6_BuyAShip_TakesItsPrice_AndTooLittleCurrencyAsksForAnExchange()
        {
            using var game = StartVeteran(soft: 500);
            void OpenFighters()
            {
                Assert.IsTrue(game.WaitFor(() => UI.Doors.Instance.IsOpen && game.Tree("Shipyard").Contains("_buyShipButton [button]")));
                game.Click("_buyShipButton");
                game.Click("CategoryFighter/_button");
                Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Buy && UI.Doors.Instance.IsOpen));
                game.Click("m_buyRightButton"); // the Dart, 1000 credits
                StringAssert.Contains("_buyPrice \"1.000\"", game.Tree("_buyUI"));
            }

            OpenFighters();
            game.Click("_buyButton");
            Assert.IsTrue(game.WaitFor(() => UnityEngine.Object.FindObjectOfType<UI.Popup.NotEnoughSoftPopup>() != null), "not enough credits: the exchange offer");
            Assert.AreEqual(500, PlayerData.Instance.SoftCurrency);
            Assert.IsNull(Yard.GetSlotData(0));

            Cheat(game, CheatType.Soft, 1000);
            game.Click("_closeButton");
            OpenFighters();
            game.Click("_buyButton");
            Assert.IsTrue(game.WaitFor(() => Yard.GetSlotData(0) != null && UI.Doors.Instance.IsOpen));
            Assert.AreEqual(500, PlayerData.Instance.SoftCurrency);
            Assert.AreEqual("Dart", Yard.GetSlotData(0).CurrentBuildData.Main.Blueprint);
            StringAssert.Contains("Dart", game.Tree("m_shipInfoPanel"), "the slot shows the ship");
        }

        [Test]
        public void J7_BuyASlot_TakesItsPrice_AndTooLittleHardShowsThePopup()
        {
            using var game = StartVeteran(hard: 60);
            Assert.AreEqual(2, Yard.SlotsOpen);
            game.Click("m_yardRightButton");
            game.Click("m_yardRightButton");
            StringAssert.Contains("m_unlockCostText \"50\"", game.Tree("Shipyard"), "the locked slot shows its price");
            game.Click("m_unlockSlotButton");
            Assert.IsTrue(game.WaitFor(() => Yard.SlotsOpen == 3));
            Assert.AreEqual(10, PlayerData.Instance.HardCurrency);

            game.WaitFor(() => UI.Doors.Instance.IsOpen);
            game.Click("m_yardRightButton");
            game.Click("m_yardRightButton");
            game.Click("m_yardRightButton");
            game.Click("m_unlockSlotButton");
            Assert.IsTrue(game.WaitFor(() => UnityEngine.Object.FindObjectOfType<UI.Popup.NotEnoughHardPopup>() != null));
            Assert.AreEqual(3, Yard.SlotsOpen);
        }
    }
}
