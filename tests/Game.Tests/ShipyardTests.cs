/*
 * Drives the running game through its shipyard screens in NUnit tests. Helpers click named
 * buttons, drag modules between named objects and poll with WaitFor until the UI or player data
 * settles; each test then checks the slot data the yard holds and the player's currencies.
 * StartBuilding chains BuyShip, Unlock and the edit button, so every building test begins in build
 * mode with a Drone in slot 0 and four modules in the picker. Yard, EditedShip, Modules and Helper
 * look their objects up again on every read, so they still work after game.Restart reloads the
 * scene. Several tests restart the game to show that what they changed comes back with the next
 * login.
 */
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
        /// <summary>
        /// The buy tab is reached through SellShipButton and then the class's category. The assert
        /// requires the Buy tab with the doors open before BuyButton is clicked. The purchase
        /// itself is not awaited here, so callers wait for Yard.GetSlotData(0) themselves. With buy
        /// false the method stops on the tab, which the Valkyrie test needs in order to reach its
        /// research button.
        /// </summary>
        internal static void BuyShip(GameSession game, ShipClass shipClass, bool buy = true)
        {
            game.Click("SellShipButton");
            game.Click("Category" + shipClass + "/_button");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Buy && UI.Doors.Instance.IsOpen));
            if (buy)
            {
                game.Click("BuyButton");
            }
        }

        /// <summary>
        /// Modules are unlocked one at a time: each UnlockTech call must fire its callback before
        /// the next starts. The module name is the assertion message, so a timeout names the module
        /// that failed.
        /// </summary>
        internal static void Unlock(GameSession game, params string[] modules)
        {
            foreach (var module in modules)
            {
                var done = false;
                BehaviourSingleton<ServerManager>.Instance.UnlockTech(module, false, false, () => done = true);
                Assert.IsTrue(game.WaitFor(() => done), module);
            }
        }

        /// <summary>
        /// FindObjectOfType runs on each read instead of being cached, so the property finds the
        /// new Shipyard after a restart reloads the scene.
        /// </summary>
        private static Shipyard Yard => UnityEngine.Object.FindObjectOfType<Shipyard>();
        private static Ship EditedShip => ShipyardUI.Instance.CurrentSlot.Main;
        /// <summary>
        /// The number of cells in the edited ship's save data, which the tests use as the count of
        /// placed modules.
        /// </summary>
        private static int Modules => EditedShip.GetShipSaveData().Cells.Count;
        /// <summary>
        /// Text of the "_text" placeholder on the first BuildHelper. Resources.FindObjectsOfTypeAll
        /// also returns inactive objects, so the helper is found even when it is not showing.
        /// </summary>
        private static string Helper => Host.Placeholders.Get<UnityEngine.UI.Text>(Resources.FindObjectsOfTypeAll<BuildHelper>().First(), "_text").text;

        /// <summary>A veteran with a Drone in slot 0 and four modules unlocked, in build mode.</summary>
        private static GameSession StartBuilding()
        {
            var game = GameSession.StartVeteran();
            BuyShip(game, ShipClass.Fighter);
            // Slot 0 must hold the bought fighter before the modules are unlocked and the edit
            // button is awaited.
            Assert.IsTrue(game.WaitFor(() => Yard.GetSlotData(0) != null && UI.Doors.Instance.IsOpen));
            Unlock(game, "Ballistic1x1", "Reactor1x1", "Engine1x1", "Armor1x1");
            Assert.IsTrue(game.WaitFor(() => game.Tree("ShipyardUI").Contains("EditShipButton [button]")));
            game.Click("EditShipButton");
            // Waiting for an object named Armor1x1 ensures the picker holds the unlocked modules
            // before any Drag looks them up by name.
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.IsBuildMode && GameObject.Find("Armor1x1") != null));
            return game;
        }

        /// <summary>
        /// Both ends are looked up by name through the host's console, so a name that matches
        /// several objects may need a path, as the Hawk test does. The tests pass hold 0.5 where a
        /// placed module must be held before it can be dragged away.
        /// </summary>
        private static void Drag(GameSession game, string from, string to, float hold = 0f) => Host.TextConsole.Drag(game.Host, Host.TextConsole.Find(from), Host.TextConsole.Find(to), hold);

        /// <summary>
        /// A tap is a drag that starts and ends on the same cell. In build mode it places the last
        /// used module again.
        /// </summary>
        private static void Tap(GameSession game, string cell) => Drag(game, cell, cell);

        [Test]
        public void J4_BuildAShip_FaultsShownThenAValidDesignIsSavedAndComesBackAfterARestart()
        {
            using var game = StartBuilding();
            // Only a gun at first, so the Accept below must fail with a power fault.
            Drag(game, "Ballistic1x1", "Cell1_2");
            Assert.AreEqual(1, Modules, "the gun is on the grid");

            game.Click("Accept");
            StringAssert.Contains("needs a reactor", Helper, "NoPower shown");
            Assert.IsTrue(ShipyardUI.Instance.IsBuildMode, "a faulty design is not saved");
            // Slot 0's saved design still has no cells, so the failed Accept stored nothing.
            Assert.AreEqual(0, Yard.GetSlotData(0).CurrentBuildData.Main.Cells.Count);

            Drag(game, "Engine1x1", "Cell1_0");
            Drag(game, "Reactor1x1", "Cell1_1");
            Drag(game, "Armor1x1", "Cell0_1");
            foreach (var cell in new[] { "Cell2_1", "Cell1_3", "Cell1_4" })
            {
                Tap(game, cell); // a tap repeats the last module
            }
            // Four drags plus three taps (each repeating Armor1x1, the last module dragged) give
            // 7, the Drone's full grid.
            Assert.AreEqual(7, Modules, "every cell filled");
            // The drop target, EditButtonsPanel, lies off the grid, so the held module is taken
            // off the ship.
            Drag(game, "Cell1_4", "EditButtonsPanel", hold: 0.5f); // held and dragged off the ship: removed
            Assert.AreEqual(6, Modules);
            game.Click("_undoButton");
            Assert.AreEqual(7, Modules, "undo puts it back");

            game.Click("Accept");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Yard), "accepted: back in the yard");
            // The accepted design is now in slot 0's build data with all 7 cells.
            Assert.AreEqual(7, Yard.GetSlotData(0).CurrentBuildData.Main.Cells.Count);

            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.AreEqual(7, Yard.GetSlotData(0).CurrentBuildData.Main.Cells.Count, "the saved design comes back");
            // A full, valid design is what makes slot 0 report Ready.
            Assert.IsTrue(Yard.CurrentShipReadyStatus == Shipyard.SlotReadyStatus.Ready);
        }

        /// <summary>A full Drone: gun, engine, reactor and armor on every other cell (a tap repeats the last module).</summary>
        private static void BuildValidDrone(GameSession game)
        {
            // Same sequence as J4. The three taps repeat Armor1x1 on the cells that are still
            // empty, so the assert at the end must see 7.
            Drag(game, "Ballistic1x1", "Cell1_2");
            Drag(game, "Engine1x1", "Cell1_0");
            Drag(game, "Reactor1x1", "Cell1_1");
            Drag(game, "Armor1x1", "Cell0_1");
            foreach (var cell in new[] { "Cell2_1", "Cell1_3", "Cell1_4" })
            {
                Tap(game, cell);
            }
            Assert.AreEqual(7, Modules);
        }

        /// <summary>
        /// Opens the build menu, waits for its popup, picks the option and confirms with
        /// _yesButton. The popup stays open, so callers close it with _closeButton.
        /// </summary>
        private static void BuildMenu(GameSession game, string button)
        {
            game.Click("_buildMenuButton");
            Assert.IsTrue(game.WaitFor(() => UnityEngine.Object.FindObjectOfType<UI.Popup.ShipBuildPopup>() != null));
            game.Click(button);
            game.Click("_yesButton");
        }

        [Test]
        public void J5_BuildVariants_CopyClearAndSwitchFollowTheServer()
        {
            using var game = StartBuilding();
            BuildValidDrone(game);
            BuildMenu(game, "CopyTo2"); // the edited build is uploaded into build 2
            // Builds is zero-based: Builds[1] is build 2. The test waits until it holds all 7
            // cells.
            Assert.IsTrue(game.WaitFor(() => Yard.GetSlotData(0).Builds[1].Main.Cells.Count == 7), "copied into build 2");
            game.Click("_closeButton");

            game.Click("Build2");
            // The switch is awaited through the toggle's selection, not assumed after the click.
            Assert.IsTrue(game.WaitFor(() => GameObject.Find("Build2").GetComponent<UI.Buttons.SimpleToggle>().IsSelected), "switched after the upload");
            Assert.AreEqual(7, Modules, "build 2 holds the copy");
            BuildMenu(game, "Clear1");
            // Clear1 empties Builds[0], the first build, while build 2 keeps its copy.
            Assert.IsTrue(game.WaitFor(() => Yard.GetSlotData(0).Builds[0].Main.Cells.Count == 0), "build 1 cleared");
            game.Click("_closeButton");

            var changed = false;
            // The listener is attached before Accept. Each event overwrites changed, so it is true
            // only if the latest upload was for index 1, build 2.
            EventManager.Attach<ShipUploadCompleteEvent>(e => changed = e.BuildIndex == 1);
            game.Click("Accept"); // accepted on another build: the uploaded build becomes the active one
            Assert.IsTrue(game.WaitFor(() => changed && ShipyardUI.Instance.CurrentTab == ShipyardTabType.Yard));
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            var slot = Yard.GetSlotData(0);
            // BuildIndex is zero-based as well: 1 is build 2, the one accepted last.
            Assert.AreEqual(1, slot.BuildIndex, "the server keeps build 2 active");
            Assert.AreEqual(0, slot.Builds[0].Main.Cells.Count);
            Assert.AreEqual(7, slot.Builds[1].Main.Cells.Count);
        }

        [Test]
        public void J5_CancelAfterABuildSwitch_PutsBackTheActiveBuildsModules()
        {
            using var game = StartBuilding();
            BuildValidDrone(game);
            game.Click("Accept");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Yard && UI.Doors.Instance.IsOpen && game.Tree("ShipyardUI").Contains("EditShipButton [button]")));
            game.Click("EditShipButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.IsBuildMode));
            game.Click("Build2");
            // Build 2 was never filled, so switching to it leaves zero modules in the editor.
            Assert.IsTrue(game.WaitFor(() => Modules == 0), "build 2 is empty");

            game.Click("_cancelButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Yard && UI.Doors.Instance.IsOpen));
            Assert.AreEqual(7, Modules, "the yard shows build 1 again");
            // Uploads are counted only from here, after the cancel, so only the second Accept
            // could raise the count.
            var uploads = 0;
            EventManager.Attach<ShipUploadCompleteEvent>(e => uploads++);
            Assert.IsTrue(game.WaitFor(() => game.Tree("ShipyardUI").Contains("EditShipButton [button]")));
            game.Click("EditShipButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.IsBuildMode));
            game.Click("Accept");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Yard));
            // WaitFor with a 1-second limit is expected to time out and return false: no upload
            // event arrived.
            Assert.IsFalse(game.WaitFor(() => uploads > 0, 1), "nothing changed, nothing uploaded");
            // Index 0, build 1, stays active, since the cancel undid the switch to build 2.
            Assert.AreEqual(0, Yard.GetSlotData(0).BuildIndex);
        }

        /// <summary>
        /// Returns the first active object of type T, or null when none is open; the tests compare
        /// with null to tell whether a popup is open or closed.
        /// </summary>
        private static T Popup<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        private static void TapTech(GameSession game, string module)
        {
            // The tech tree's buttons are looked up by name, so the test waits until the module's
            // button exists before clicking.
            Assert.IsTrue(game.WaitFor(() => GameObject.Find("TechTreeButton" + module) != null));
            game.Click("TechTreeButton" + module);
        }

        [Test]
        public void J8_UnlockATech_UpgradeItsParameters_WithAndWithoutBoosters_ThenTheModule()
        {
            using var game = GameSession.StartVeteran();
            // One credit-saver booster plus chips and gold chips. The gold chips later pay for the
            // module level.
            game.Cheat(CheatType.AddBooster, 1, "booster_credits");
            game.Cheat(CheatType.Chips, 100);
            game.Cheat(CheatType.GoldChips, 100);
            BuyShip(game, ShipClass.Fighter);
            Assert.IsTrue(game.WaitFor(() => Yard.GetSlotData(0) != null && UI.Doors.Instance.IsOpen));
            game.Click("Research");
            TapTech(game, "Ballistic1x1");
            Assert.IsTrue(game.WaitFor(() => Popup<UI.Popup.ModuleInfoPopup>() != null), "module info");
            StringAssert.Contains("_price \"100\"", game.Tree("ModuleInfoPopup(Clone)"));
            game.Click("BuyButton"); // TechUnlockRequest → UnlockTech
            Assert.IsTrue(game.WaitFor(() => PlayerData.Instance.IsTechUnlocked("Ballistic1x1")));
            // 99900 means the tech's shown price of 100 was taken.
            Assert.AreEqual(99900, PlayerData.Instance.SoftCurrency);

            TapTech(game, "Ballistic1x1"); // an unlocked tech opens its upgrades
            Assert.IsTrue(game.WaitFor(() => Popup<UI.ModuleParameterUpgrade.ModuleUpgradesPopup>() != null));
            StringAssert.Contains("_value \"20\"", game.Tree("_pickedParameterPanel"), "damage at level 0");
            StringAssert.Contains("_cost \"200\"", game.Tree("_upgradeParameterButton"), "the first step shows its price");
            game.Click("_upgradeParameterButton");
            // Damage goes from 20 at level 0 to 22 at level 1.
            Assert.IsTrue(game.WaitFor(() => game.Tree("_pickedParameterPanel").Contains("_value \"22\"")), "recomputed from level 1");
            // 99900 − 200 = 99700.
            Assert.AreEqual(99700, PlayerData.Instance.SoftCurrency, "the first step's price");

            game.Click("_softBoosterButton");
            Assert.IsTrue(game.WaitFor(() => Popup<UI.Popup.BoosterSelectionPopup>() != null));
            game.Click("BoosterPanelbooster_credits_SelectButton");
            game.Click("BoosterSelectionPopup(Clone)/_okButton");
            Assert.IsTrue(game.WaitFor(() => Popup<UI.Popup.BoosterSelectionPopup>() == null));
            game.Click("_upgradeParameterButton"); // the credit saver takes 20% off
            // 550 × 0.8 = 440, and 99700 − 440 = 99260. The test waits for that exact balance, not
            // just any drop.
            Assert.IsTrue(game.WaitFor(() => PlayerData.Instance.SoftCurrency == 99260), "the second step's 550 less 20% (its chance is below 100)");
            // No booster_credits entry with a count above zero remains after the single one is
            // used.
            Assert.IsFalse(PlayerData.Instance.Boosters.Boosters.Any(b => b.Id == "booster_credits" && b.Count > 0), "the booster is spent");

            // Every parameter at its cap: the module itself can be upgraded, also where the module has fewer
            // parameters than the popup has panels (Laser1x1 has two).
            Unlock(game, "Laser1x1");
            // Both cheats raise every parameter of the named module to its cap. The restart that
            // follows reloads the player data with those levels.
            game.Cheat(CheatType.UpgradeModuleParameters, 0, "Laser1x1");
            game.Cheat(CheatType.UpgradeModuleParameters, 0, "Ballistic1x1");
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            game.Click("Research");
            TapTech(game, "Laser1x1");
            Assert.IsTrue(game.WaitFor(() => game.Tree("ModuleUpgradesPopup(Clone)").Contains("_upgradeModuleButton [")));
            StringAssert.DoesNotContain("_upgradeParameterButton", game.Tree("ModuleUpgradesPopup(Clone)"), "no parameter upgrade beside the module's");
            // A 1-second WaitFor that must fail: the tap on the tech button did not also open the
            // module info popup.
            Assert.IsFalse(game.WaitFor(() => Popup<UI.Popup.ModuleInfoPopup>() != null, 1), "a tap is no long press");
            game.Click("ModuleUpgradesPopup(Clone)/_backButton");
            Assert.IsTrue(game.WaitFor(() => Popup<UI.ModuleParameterUpgrade.ModuleUpgradesPopup>() == null));
            TapTech(game, "Laser1x1");
            // A longer 3-second limit is given, since the popup must reopen after the earlier one
            // closed.
            Assert.IsTrue(game.WaitFor(() => Popup<UI.ModuleParameterUpgrade.ModuleUpgradesPopup>() != null, 3), "a later tap opens it again");
            game.Click("ModuleUpgradesPopup(Clone)/_backButton");
            TapTech(game, "Ballistic1x1");
            Assert.IsTrue(game.WaitFor(() => game.Tree("ModuleUpgradesPopup(Clone)").Contains("_upgradeModuleButton [")));
            game.Click("_upgradeModuleButton");
            Assert.IsTrue(game.WaitFor(() => PlayerData.Instance.ModulesData.Modules.Any(m => m.ModuleId == "Ballistic1x1" && m.Level == 2)));
            // 100 − 90 = 10 gold chips paid for module level 2.
            Assert.AreEqual(90, PlayerData.Instance.GoldChips, "the level's price");
            game.Click("ModuleUpgradesPopup(Clone)/_backButton");
            TapTech(game, "Ballistic1x1");
            // The popup is closed and reopened, so the "lv.2" label comes from a fresh read of the
            // module's level.
            Assert.IsTrue(game.WaitFor(() => game.Tree("ModuleUpgradesPopup(Clone)").Contains("\"lv.2\""), 3f), "shown at its new level");

            game.Click("ModuleUpgradesPopup(Clone)/_backButton");
            game.Click("Shipyard");
            Assert.IsTrue(game.WaitFor(() => game.Tree("ShipyardUI").Contains("EditShipButton [button]")));
            game.Click("EditShipButton");
            // Back in the shipyard, build mode is entered again to check the picker shows
            // Ballistic1x1.
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.IsBuildMode && GameObject.Find("Ballistic1x1") != null), "the unlocked module is in the picker");
        }

        [Test]
        public void Placement_MissingAndOccupiedCells_EachFault_AndUndoDepth()
        {
            using var game = StartBuilding();
            Drag(game, "Armor1x1", "Cell0_0");
            // The Drone has no cell at 0_0, so the drop places nothing.
            Assert.AreEqual(0, Modules, "no module on a missing cell");
            Drag(game, "Engine1x1", "Cell1_1");
            // Cell1_1 does not take an engine, so this drop is refused as well.
            Assert.AreEqual(0, Modules, "an engine needs an engine cell");
            Drag(game, "Ballistic1x1", "Cell1_2");
            Drag(game, "Armor1x1", "Cell1_2");
            Assert.AreEqual("Armor1x1", EditedShip.GetCell(new IntVector2(1, 2)).Module.name, "a module dropped on another replaces it");

            game.Click("Accept");
            // All four faults are checked at once, in lower case so a capital letter in the helper
            // text does not matter.
            foreach (var text in new[] { "needs a weapon", "needs a reactor", "needs an engine", "fill every cell" })
            {
                StringAssert.Contains(text, Helper.ToLowerInvariant());
            }

            game.Click("_undoButton");
            // StartsWith is used because the restored module's object name may carry a suffix
            // after the module id.
            StringAssert.StartsWith("Ballistic1x1", EditedShip.GetCell(new IntVector2(1, 2)).Module.name, "undo restores the replaced module");
            foreach (var cell in new[] { "Cell0_1", "Cell2_1", "Cell1_3", "Cell1_4", "Cell1_1", "Cell1_0" })
            {
                Tap(game, cell);
            }
            // The taps repeat the last module (Armor1x1) on six cells. Five are placed and Cell1_0
            // is refused, so 1 + 5 = 6.
            Assert.AreEqual(6, Modules, "the engine cell takes no armor");
            for (var i = 0; i < 8; i++)
            {
                game.Click("_undoButton");
            }
            // The history holds six placements: the gun, kept after the earlier undo, and the five
            // taps. Eight undos remove only five of them and leave the gun, so the count is 1.
            // Unlimited undo would have reached 0.
            Assert.AreEqual(1, Modules, "five steps of undo at most");
        }

        [Test]
        public void J6_BuyAShip_TakesItsPrice_AndTooLittleCurrencyAsksForAnExchange()
        {
            // Only 500 soft, half the Dart's price, so the first attempt must fail.
            using var game = GameSession.StartVeteran(soft: 500);
            void OpenFighters()
            {
                Assert.IsTrue(game.WaitFor(() => UI.Doors.Instance.IsOpen && game.Tree("ShipyardUI").Contains("SellShipButton [button]")));
                game.Click("SellShipButton");
                game.Click("CategoryFighter/_button");
                Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Buy && UI.Doors.Instance.IsOpen));
                game.Click("m_buyRightButton"); // the Dart, 1000 credits
                // The price text uses a dot as the thousands separator, so 1000 shows as "1.000".
                StringAssert.Contains("_buyPrice \"1.000\"", game.Tree("BuyUI"));
            }

            OpenFighters();
            game.Click("BuyButton");
            Assert.IsTrue(game.WaitFor(() => UnityEngine.Object.FindObjectOfType<UI.Popup.NotEnoughSoftPopup>() != null), "not enough credits: the exchange offer");
            Assert.AreEqual(500, PlayerData.Instance.SoftCurrency);
            // The failed purchase left slot 0 empty and the 500 credits untouched.
            Assert.IsNull(Yard.GetSlotData(0));

            // 500 + 1000 = 1500 credits. The exchange popup is closed and the fighters are opened
            // again.
            game.Cheat(CheatType.Soft, 1000);
            game.Click("_closeButton");
            OpenFighters();
            game.Click("BuyButton");
            Assert.IsTrue(game.WaitFor(() => Yard.GetSlotData(0) != null && UI.Doors.Instance.IsOpen));
            // 1500 − 1000 = 500 left after the Dart.
            Assert.AreEqual(500, PlayerData.Instance.SoftCurrency);
            Assert.AreEqual("Dart", Yard.GetSlotData(0).CurrentBuildData.Main.Blueprint);
            StringAssert.Contains("Dart", game.Tree("m_shipInfoPanel"), "the slot shows the ship");
        }

        [Test]
        public void J6_ShipMod_GatesItsCells_NeedsItsPrice_ThenOpensThemToTheDesign()
        {
            // 20 hard, 10 short of the Hawk's mod, which costs 30.
            using var game = GameSession.StartVeteran(hard: 20);
            BuyShip(game, ShipClass.Corvette); // the Hawk
            Assert.IsTrue(game.WaitFor(() => Yard.GetSlotData(0) != null && UI.Doors.Instance.IsOpen && game.Tree("ShipyardUI").Contains("m_modButton [button]")));
            Unlock(game, "Armor1x1", "Ballistic1x1", "Reactor1x1", "Engine1x1");
            // Without the mod the Hawk's info panel shows 19 open cells.
            StringAssert.Contains("_cells \"19\"", game.Tree("m_shipInfoPanel"));
            Assert.IsTrue(game.WaitFor(() => UI.Doors.Instance.IsOpen && game.Tree("ShipyardUI").Contains("EditShipButton [button]")));
            game.Click("EditShipButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.IsBuildMode && GameObject.Find("Armor1x1") != null));
            Drag(game, "Armor1x1", "Cell0_3");
            // Cell0_3 is a side pod cell, which stays closed until the mod is owned.
            Assert.AreEqual(0, Modules, "a side pod cell without the mod takes nothing");
            Drag(game, "Armor1x1", "Cell1_3");
            Assert.AreEqual(1, Modules, "the cell beside it does");
            game.Click("_cancelButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Yard && UI.Doors.Instance.IsOpen));

            game.Click("m_modButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Mods));
            game.Click("ModButton(Clone)/_button");
            StringAssert.Contains("_cost \"30\"", game.Tree("_modUi"));
            game.Click("_purchaseButton");
            Assert.IsTrue(game.WaitFor(() => Popup<UI.Popup.NotEnoughHardPopup>() != null), "30 asked, 20 held");
            Assert.AreEqual(20, PlayerData.Instance.HardCurrency);
            Assert.IsFalse(game.Tree("_modUi").Contains("(Owned)"));
            // The popup's Close is called directly, as its close button would.
            Popup<UI.Popup.NotEnoughHardPopup>().Close(); // its close button's call
            // 20 + 100 = 120 hard before the second purchase.
            game.Cheat(CheatType.Hard, 100);
            game.Click("_purchaseButton");
            Assert.IsTrue(game.WaitFor(() => game.Tree("_modUi").Contains("(Owned)")), "with enough hard the mod is bought (UpgradeShip)");
            StringAssert.Contains("_text \"Modification unlocked!\"", game.Tree("TimeoutMessagePopup(Clone)"));
            StringAssert.DoesNotContain("_purchaseButton", game.Tree("_modUi"), "an owned mod is not offered again");
            // 120 − 30 = 90.
            Assert.AreEqual(120 - 30, PlayerData.Instance.HardCurrency);
            game.Click("_modUi/_backButton");
            // 19 + 2 = 21 open cells once the side pods are open.
            Assert.IsTrue(game.WaitFor(() => game.Tree("m_shipInfoPanel").Contains("_cells \"21\"")), "the side pods' two cells are open");

            // The grid hidden when the mods tab closes shows again once the yard's camera stops.
            Assert.IsTrue(game.WaitFor(() => GameObject.Find("Cell0_3") != null && game.Tree("ShipyardUI").Contains("EditShipButton [button]")));
            game.Click("EditShipButton");
            // Cell2_5 is waited for as well, since the grid's rows appear one after another and
            // this one shows last.
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.IsBuildMode && GameObject.Find("Reactor1x1") != null && GameObject.Find("Cell2_5") != null), "the rows show top last");
            Drag(game, "Armor1x1", "Cell0_3");
            Assert.AreEqual(1, Modules, "the opened side pod cell takes a module");
            Drag(game, "Ballistic1x1", "Cell2_5");
            Drag(game, "Engine1x1", "Cell1_0");
            Drag(game, "Reactor1x1", "Cell3_0");
            // After the first armor is placed, a bare Armor1x1 could match the module on the grid.
            // The container path picks the picker's copy.
            Drag(game, "_containerRectTransform/Armor1x1", "Cell4_3"); // the picker's, not the placed one
            // Six named cells, then rows 1 and 2 with x from 0 to 4 ("0_1" … "4_1", "0_2" …
            // "4_2"), give 16 taps. With the 5 drags that makes 21 modules.
            foreach (var cell in new[] { "1_4", "2_4", "3_4", "1_3", "2_3", "3_3" }.Concat(from y in new[] { 1, 2 } from x in Enumerable.Range(0, 5) select x + "_" + y))
            {
                Tap(game, "Cell" + cell);
            }
            Assert.AreEqual(21, Modules);
            game.Click("Accept");
            // Helper is appended to the message, so a failed save shows the fault text that
            // stopped it.
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Yard), "a full design is saved: " + Helper);
            Assert.IsTrue(Yard.GetSlotData(0).CurrentBuildData.Main.Cells.Any(c => c.X == 0 && c.Y == 3 && c.Module == "Armor1x1"), "with the side pod's module");

            game.Restart(); // the server keeps the mod, in every variant
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.IsTrue(game.WaitFor(() => GameObject.Find("m_shipInfoPanel") != null && game.Tree("m_shipInfoPanel").Contains("_cells \"21\"")), "the side pods stay open");
            // Every build of the slot carries mod mask 1 after the restart, not just the one
            // edited.
            Assert.IsTrue(Yard.GetSlotData(0).Builds.All(b => b.Main.ModMask == 1));
            // The mod's 30 stays paid after the restart: 120 − 30 = 90.
            Assert.AreEqual(90, PlayerData.Instance.HardCurrency);
        }

        [Test]
        public void J7_TheReadyStatusGatesBattle()
        {
            using var game = StartBuilding();
            // Resources.FindObjectsOfTypeAll also returns inactive objects, so the battle button
            // is found while build mode hides it.
            var battle = Resources.FindObjectsOfTypeAll<UI.Buttons.GoToBattleButton>().First().GetComponent<UnityEngine.UI.Button>();
            Assert.AreEqual(Shipyard.SlotReadyStatus.NotReady, Yard.CurrentShipReadyStatus, "an empty design");
            Assert.IsFalse(battle.interactable);
            BuildValidDrone(game);
            game.Click("Accept");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Yard && UI.Doors.Instance.IsOpen));
            Assert.AreEqual(Shipyard.SlotReadyStatus.Ready, Yard.CurrentShipReadyStatus);
            // Interactability is polled, since the button updates after the status changes.
            Assert.IsTrue(game.WaitFor(() => battle.interactable), "a ready ship may go to battle");
        }

        [Test]
        public void J6_SellShipSchemes_ForSoftCurrency()
        {
            using var game = GameSession.StartVeteran();
            // Five Hawk schemes are added. They reach the client only after the restart below.
            game.Cheat(CheatType.Schemes, 5, "Hawk");
            game.Restart(); // the schemes come with the login
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            game.Click("_shopButton");
            Assert.IsTrue(game.WaitFor(() => game.Tree("PopupManager").Contains("OpenSellSchemesButton(Clone)")));
            game.Click("OpenSellSchemesButton(Clone)");
            Assert.IsTrue(game.WaitFor(() => Popup<UI.Popup.SellSchemesPopup>() != null));
            StringAssert.Contains("_amountText \"x5\"", game.Tree("SellSchemesPopup(Clone)"));
            game.Click("_sellButton");
            // 500 for five schemes, 100 each.
            StringAssert.Contains("_costText \"500\"", game.Tree("ConfirmSellSchemePopup(Clone)"));
            game.Click("ConfirmSellSchemePopup(Clone)/_yesButton"); // SchemeService → SellShipSchemes
            // The exact balance 100500 shows that the 500 was added.
            Assert.IsTrue(game.WaitFor(() => PlayerData.Instance.SoftCurrency == 100500));
            Assert.IsFalse(PlayerData.Instance.ShipSchemes.Schemes.Any(x => x.Count > 0), "every Hawk scheme sold");
        }

        [Test]
        public void J6_ResearchTheValkyrieAndItsWings_TooFewSchemesShowTheHelper_ThenBothAreBought()
        {
            using var game = GameSession.StartVeteran(); // level 3; the Valkyrie (level 5) asks 5 schemes, its wings 3
            // Each call adds schemes and restarts. It then opens the frigate buy tab without
            // buying, where the Valkyrie's research button lives.
            void WithSchemes(int count)
            {
                game.Cheat(CheatType.Schemes, count, "Valkyrie");
                game.Restart(); // the schemes come with the login
                Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
                BuyShip(game, ShipClass.Frigate, buy: false);
            }
            // Sums the counts of all Valkyrie scheme entries.
            int Schemes() => PlayerData.Instance.ShipSchemes.Schemes.Where(x => x.Id == "Valkyrie").Sum(x => x.Count);

            WithSchemes(4);
            // 4 held against the 5 the research asks for.
            StringAssert.Contains("_counter \"4/5\"", game.Tree("BuyUI"));
            StringAssert.DoesNotContain("BuyButton", game.Tree("BuyUI"), "only research is offered");
            game.Click("_researchState/_researchButton");
            StringAssert.Contains("Not enough ship schemes", game.Tree("_buildHelper"), "the helper over the buy tab");
            Assert.IsEmpty(PlayerData.Instance.ShipSchemes.UnlockedShips);

            // The second call adds 4 more, so 8 are held.
            WithSchemes(4); // 5 for the ship, 3 for its wings
            game.Click("_researchState/_researchButton"); // ResearchShip
            Assert.IsTrue(game.WaitFor(() => game.Tree("BuyUI").Contains("_buyPrice \"20.000\"")), "researched: it is bought for credits");
            // 8 − 5 = 3 left, exactly the price of the wings.
            Assert.AreEqual(3, Schemes());
            game.Click("BuyButton");
            Assert.IsTrue(game.WaitFor(() => Yard.GetSlotData(0)?.Blueprint == "Valkyrie" && UI.Doors.Instance.IsOpen && game.Tree("ShipyardUI").Contains("m_modButton [button]")));
            // 100000 − 20000 = 80000 after buying the Valkyrie.
            Assert.AreEqual(80000, PlayerData.Instance.SoftCurrency);

            game.Click("m_modButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardTabType.Mods == ShipyardUI.Instance.CurrentTab));
            game.Click("ModButton(Clone)/_button"); // the second: the wings
            var mod = game.Tree("_modUi");
            StringAssert.Contains("_modName \"Wings\"", mod);
            StringAssert.Contains("3</color>/3\"", mod, "the research price");
            StringAssert.DoesNotContain("_purchaseButton", mod);
            game.Click("_modUi/_researchButton"); // ResearchShipMod
            Assert.IsTrue(game.WaitFor(() => game.Tree("_modUi").Contains("_purchaseButton")), "researched: it is bought for hard");
            // 3 − 3 = 0 schemes left after researching the wings.
            Assert.AreEqual(0, Schemes());
            // The single unlocked ship records mask 2 for its researched wings. The Hawk's first
            // mod showed as 1.
            Assert.AreEqual(2, PlayerData.Instance.ShipSchemes.UnlockedShips.Single().ModMask);
            game.Click("_purchaseButton");
            Assert.IsTrue(game.WaitFor(() => game.Tree("_modUi").Contains("(Owned)")));
            // The wings cost 80 hard.
            Assert.AreEqual(10000 - 80, PlayerData.Instance.HardCurrency);
        }

        [Test]
        public void J7_BuyASlot_TakesItsPrice_AndTooLittleHardShowsThePopup()
        {
            using var game = GameSession.StartVeteran(hard: 60);
            // A veteran starts with one open slot.
            Assert.AreEqual(1, Yard.SlotsOpen);
            game.Click("RightArrow");
            StringAssert.Contains("m_unlockCostText \"50\"", game.Tree("ShipyardUI"), "the locked slot shows its price");
            game.Click("UnlockSlotButton");
            Assert.IsTrue(game.WaitFor(() => Yard.SlotsOpen == 2));
            // 60 − 50 = 10 hard left.
            Assert.AreEqual(10, PlayerData.Instance.HardCurrency);

            game.WaitFor(() => UI.Doors.Instance.IsOpen);
            game.Click("RightArrow");
            // Two more right arrows reach the next locked slot.
            game.Click("RightArrow");
            game.Click("UnlockSlotButton");
            Assert.IsTrue(game.WaitFor(() => UnityEngine.Object.FindObjectOfType<UI.Popup.NotEnoughHardPopup>() != null));
            // 10 hard does not pay for the next slot, so the count stays at 2.
            Assert.AreEqual(2, Yard.SlotsOpen);
        }

        [Test]
        public void J7_BattlesWearTheShip_RepairTimerGatesBattle_InstantRepairPays()
        {
            using var game = BattleTests.Start(); // a Dart: durability 10, repair 60 min or 100 hard
            // Battles are fought until the yard reports a repair time. Durability is 10 and each
            // battle takes at least 1, so more than 10 battles means something failed, and the
            // assert inside stops the loop.
            for (var battles = 0; Yard.GetTimeToRepairCurrent() <= 0; battles++)
            {
                Assert.Less(battles, 10, "each battle wears the ship by 1 (win) or 2 (loss)");
                // Durability is read before the battle, so the wait after it can see the drop.
                var durability = Yard.GetDurability(0);
                game.Click("BattleButton");
                Assert.IsTrue(game.WaitForScene(SceneName.RerollScene));
                game.Click("Fight");
                BattleTests.FightToResult(game);
                game.Click("OkButton");
                Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
                // The new durability is awaited after the return to the menu, since it comes from
                // the server.
                Assert.IsTrue(game.WaitFor(() => Yard.GetDurability(0) < durability), "the server's durability comes back");
            }
            Assert.AreEqual(0, Yard.GetDurability(0));
            Assert.IsTrue(Yard.IsRepairRequired());
            var battle = GameObject.Find("BattleButton").GetComponent<UnityEngine.UI.Button>();
            Assert.IsTrue(game.WaitFor(() => !battle.interactable), "no battle while the repair runs");
            var timer = game.Tree("RepairTimer");
            StringAssert.Contains("_timeText \"", timer);
            StringAssert.Contains("_costText \"100\"", timer, "the Dart's full repair price");
            var hard = PlayerData.Instance.HardCurrency;
            // The hard held must be below the 100 price, so the first instant repair fails.
            Assert.Less(hard, 100);
            game.Click("RepairTimer/_instantRepairButton"); // RepairCurrentShip
            Assert.IsTrue(game.WaitFor(() => Popup<UI.Popup.NotEnoughHardPopup>() != null), "too little hard");
            Popup<UI.Popup.NotEnoughHardPopup>().Close();
            // +100 hard. After paying 100 the balance must come back to the saved value.
            game.Cheat(CheatType.Hard, 100);
            // Unity names instantiated popups after their prefab plus "(Clone)", so this is the
            // name the shown repair popup will carry.
            var repairPopup = Host.Placeholders.Get<UI.Popup.Popup>(Yard, "_repairPopup").name + "(Clone)";
            var repaired = false;
            // The flag is or-assigned, so once the repair popup has been seen, later popups cannot
            // clear it.
            BehaviourSingleton<UI.Popup.PopupManager>.Instance.PopupShown += p => repaired |= ((Component)p).name == repairPopup;
            game.Click("RepairTimer/_instantRepairButton"); // → InstantRepair
            // The saved balance plus 100 minus the 100 price gives back the saved value.
            Assert.IsTrue(game.WaitFor(() => PlayerData.Instance.HardCurrency == hard), "the price is taken");
            Assert.IsTrue(game.WaitFor(() => battle.interactable && repaired), "the repair popup, and ready again");
            // Repair restores the full durability of 10.
            Assert.AreEqual(10, Yard.GetDurability(0));
            StringAssert.Contains("_costText \"0\"", game.Tree("RepairTimer"), "the timer stops");
        }
    }
}
