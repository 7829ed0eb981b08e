/*
 * End-to-end tests of the name prompt, the first-time flow and two situational tutorials. They
 * drive a GameSession by clicking, typing and dragging named objects, and assert on scenes,
 * singletons and text trees of the UI. NewPlayerAtNamePrompt forces a new guest's saved flow to
 * Nickname and restarts into the prompt. TryName submits a name and returns the error text.
 * TapPopups, Place and AcceptAndBattle cover the repeated steps of the build-and-battle cycle, and
 * Swipe sends a hand-made drag. State, Glow, Shown and Says read the flow state, the pulsar's
 * target and the shown dialogs for the assertions.
 */
using System.IO;
using System.Linq;
using Data;
using UI;
using UI.Popup;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>J2 (the name prompt) and J31 (the first-time flow).</summary>
    public class TutorialTests
    {
        /// <summary>
        /// A new player, guest login, then the flow saved at Nickname (where Battle3's end leaves
        /// it) and a restart: the game resumes at the name prompt.
        /// </summary>
        internal static void NewPlayerAtNamePrompt(GameSession game)
        {
            Assert.IsTrue(game.WaitForScene(SceneName.IntroScene));
            game.Click("GuestLogin");
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            // Setting the state directly skips playing the flow. The restart makes the game read
            // the saved state and open the name prompt instead of the menu.
            FirstTimeFlow.Instance.SetState(FlowState.Nickname);
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.NamePrompt), "the flow resumes at the name prompt");
        }

        /// <summary>
        /// Types and confirms a name, then waits up to 5 for an error text or for the scene to
        /// leave the prompt. The text is cleared after reading, so the next call's wait cannot end
        /// at once on the old message. An empty result means the name was accepted. For example,
        /// "Al" stays on the prompt and returns the too-short message.
        /// </summary>
        private static string TryName(GameSession game, string name)
        {
            game.Type("NamePrompt", name);
            game.Click("Confirm");
            var errorText = GameObject.Find("m_errorText").GetComponent<Text>();
            // The wait's result is not checked: if it times out, whatever text is there, possibly
            // empty, is returned.
            game.WaitFor(() => errorText.text != "" || GameSession.Scene != nameof(SceneName.NamePrompt), 5);
            var error = errorText.text;
            errorText.text = "";
            return error;
        }

        [Test]
        public void NamePrompt_RefusesEmptyFilteredAndTakenNames_AndARealOneLeadsToThePlayerMenu()
        {
            using var game = GameSession.Start();
            NewPlayerAtNamePrompt(game);

            // No gender is picked yet, so even a valid-length name is refused for that first.
            Assert.AreEqual("Choose a gender.", TryName(game, "Ace"));
            game.Click("Man");
            Assert.AreEqual("The name is too short.", TryName(game, ""));
            Assert.AreEqual("The name is too short.", TryName(game, "Al"));
            Assert.AreEqual("The name cannot contain spaces.", TryName(game, "Red Ace"));
            // The expected message shows the filter treating digits as look-alike letters, so this
            // name hits the forbidden word.
            Assert.AreEqual("The name cannot contain \"admin\".", TryName(game, "4dm1nAce"), "digits read as letters");
            // Refused in lower case though typed with a capital, so this check ignores case.
            Assert.AreEqual("The name \"captain\" is not allowed.", TryName(game, "Captain"));

            // An empty error with the scene left behind means the server took the name.
            Assert.AreEqual("", TryName(game, "RedAce"));
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu), "a real name leads to the player menu");
            Assert.AreEqual("RedAce", PlayerData.Instance.Nickname);
            Assert.AreEqual(FlowState.AfterFlow, FirstTimeFlow.Instance.GetCurrentState());

            // Another install on the same server: a second account may not take the name.
            PlayerPrefs.DeleteAll();
            // With PlayerPrefs and stats.json gone, the restart behaves like a fresh install and a
            // new guest logs in, while the server still holds the first account's name.
            File.Delete(Path.Combine(game.DataFolder, "stats.json"));
            game.Restart();
            NewPlayerAtNamePrompt(game);
            game.Click("Woman");
            // The taken check ignores case: "redace" clashes with "RedAce", and the prompt stays
            // open.
            Assert.AreEqual("This name is taken.", TryName(game, "redace"));
            Assert.AreEqual(nameof(SceneName.NamePrompt), GameSession.Scene);
        }

        /// <summary>Taps every open tutorial popup away (a tap anywhere on it closes it).</summary>
        private static void TapPopups(GameSession game)
        {
            // Capped at five taps, so a popup that never closes cannot hold the test forever. The
            // 30 host steps after each tap let it close and the next one appear.
            for (var i = 0; i < 5 && Object.FindObjectOfType<TutorialPopup>() != null; i++)
            {
                Host.TextConsole.Click(Object.FindObjectOfType<TutorialPopup>().gameObject);
                game.Host.Step(30);
            }
        }

        /// <summary>Drags a module from the picker onto a cell; the guided step moves on.</summary>
        private static void Place(GameSession game, string module, string cell, int step)
        {
            // Open popups are cleared before the drag from the picker.
            TapPopups(game);
            Host.TextConsole.Drag(game.Host, Host.TextConsole.Find("_containerRectTransform/" + module), Host.TextConsole.Find(cell));
            // The step must equal both the flow's build index and the ship's cell count. Calls
            // must therefore come in order from 1, with nothing else placed in between: 1 after
            // the first gun, 5 after the armour.
            Assert.AreEqual(step, FirstTimeFlow.Instance.data.shipBuildIndex, module + " is placed on " + cell);
            Assert.AreEqual(step, ShipyardUI.Instance.CurrentSlot.Main.GetShipSaveData().Cells.Count);
        }

        /// <summary>
        /// The built ship accepted, which leads on to the given tutorial battle, then that battle from
        /// the yard's battle button to the result's OK (after the ship that a new level unlocks), back in the menu.
        /// </summary>
        private static void AcceptAndBattle(GameSession game, FlowState battle, string message, SceneName then = SceneName.PlayerMenu, string unlocked = null)
        {
            TapPopups(game);
            game.Click("Accept");
            // Accept must move the flow to the given battle state within a limit of 5, or the test
            // fails with message.
            Assert.IsTrue(game.WaitFor(() => State == battle, 5), message);
            TapPopups(game);
            game.Click("BattleButton");
            Assert.IsTrue(game.WaitForScene(SceneName.BattleScene), "a battle against the flow's enemy");
            // The battle counts as ended on either the escapable result popup or the unlock popup.
            // The unlock popup shows first when the result raises the level.
            Assert.IsTrue(game.WaitFor(() => BattleResultPopup.isReadyToEscapeWindow || Object.FindObjectOfType<BlueprintUnlockPopup>() != null, 60), "the battle ends and its result shows");
            // With unlocked given, the unlock popup must show and name that ship before its OK is
            // tapped and the result popup is awaited. Without it, no unlock is checked.
            if (unlocked != null)
            {
                Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<BlueprintUnlockPopup>() != null), "the new level unlocks a ship");
                StringAssert.Contains(unlocked, game.Tree("BlueprintUnlockPopup(Clone)"));
                game.Click("BG/OkButton");
                Assert.IsTrue(game.WaitFor(() => BattleResultPopup.isReadyToEscapeWindow));
            }
            // The steps let the result popup settle before its OK. The then argument names the
            // scene that OK leads to: the player menu by default, the name prompt after the third
            // battle.
            game.Host.Step(30);
            game.Click("OkButton");
            Assert.IsTrue(game.WaitForScene(then));
        }

        private static FlowState State => FirstTimeFlow.Instance.GetCurrentState();

        /// <summary>What the highlighter's pulsar glows over (null when it is off).</summary>
        private static string Glow => Host.Placeholders.Get<TutorialPulsarSettings>(Object.FindObjectOfType<TutorialPulsar>(), "_settings")?.Target.name;

        /// <summary>
        /// J31: Buy1 (the Drone) → Build1 (the guided placements, taps, accept) → Battle1 → Tech1
        /// (Ballistic1x2) → Build2 → Battle2 → Buy2 (the Dart) → Build3 → Battle3 → Nickname →
        /// AfterFlow; the state is kept in "ftf" and survives a restart.
        /// </summary>
        [Test]
        public void FirstTimeFlow_LeadsANewPlayerFromBuyingToTheNamePrompt_AndResumesAfterARestart()
        {
            using var game = GameSession.Start();
            Assert.IsTrue(game.WaitForScene(SceneName.IntroScene));
            game.Click("GuestLogin");
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            // A guest who has just logged in starts the flow at Buy1.
            Assert.AreEqual(FlowState.Buy1, State);
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<TutorialPopup>() != null), "the first dialog shows");
            Assert.IsTrue(game.WaitFor(() => Glow == "SellShipButton"), "the buy-ship button glows");
            TapPopups(game);
            game.Click("SellShipButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Buy && UI.Doors.Instance.IsOpen), "the one class open at level 1 opens at once");
            game.Click("BuyButton");
            Assert.IsTrue(game.WaitFor(() => State == FlowState.Build1), "buying the ship leads on to building it");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance != null && ShipyardUI.Instance.CurrentTab == ShipyardTabType.Yard && UI.Doors.Instance.IsOpen
                && Object.FindObjectOfType<TutorialPopup>() != null && Glow == "EditShipButton", 10), "the yard is back, with the next dialog and the edit button glowing");
            TapPopups(game);
            Assert.IsTrue(game.WaitFor(() => game.Tree("ShipyardUI").Contains("EditShipButton [button]"), 5));
            game.Click("EditShipButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.IsBuildMode && GameObject.Find("Ballistic1x1") != null, 5));
            TapPopups(game);
            // Five guided placements, each adding one cell and one build-index step.
            Place(game, "Ballistic1x1", "Cell1_2", 1);
            Place(game, "Ballistic1x1", "Cell1_3", 2);
            Place(game, "Reactor1x1", "Cell1_1", 3);
            Place(game, "Engine1x1", "Cell1_0", 4);
            Place(game, "Armor1x1", "Cell0_1", 5);
            // Dragging a cell onto itself acts as a tap, and each tap repeats the armour. Five
            // placed modules plus two taps give the seven cells counted below.
            foreach (var cell in new[] { "Cell1_4", "Cell2_1" })
            {
                TapPopups(game);
                Host.TextConsole.Drag(game.Host, Host.TextConsole.Find(cell), Host.TextConsole.Find(cell));
            }
            Assert.AreEqual(7, ShipyardUI.Instance.CurrentSlot.Main.GetShipSaveData().Cells.Count, "a tap repeats the armour");
            // The first battle raises the level, so its result is followed by the unlock popup
            // naming the Dart.
            AcceptAndBattle(game, FlowState.Battle1, "the built ship leads on to the first battle", unlocked: "Dart");
            Assert.AreEqual(FlowState.Tech1, State, "the battle leads on to the tech tree");
            TapPopups(game);
            game.Click("Research");
            TapPopups(game);
            // The tech button is awaited because the research screen fills in after the click.
            Assert.IsTrue(game.WaitFor(() => GameObject.Find("TechTreeButtonBallistic1x2") != null));
            game.Click("TechTreeButtonBallistic1x2");
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<ModuleInfoPopup>() != null));
            game.Click("BuyButton");
            Assert.IsTrue(game.WaitFor(() => State == FlowState.Build2), "the unlocked tech leads on to the second build");
            // The action text turns to "Upgrade" once the tech is owned.
            Assert.IsTrue(game.WaitFor(() => game.Tree("TechTreeButtonBallistic1x2").Contains("_actionText \"Upgrade\"")), "the tech shows as bought");
            TapPopups(game);
            game.Click("Shipyard");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Yard && Object.FindObjectOfType<TutorialPopup>() != null && Glow == "EditShipButton", 5));
            TapPopups(game);
            Assert.IsTrue(game.WaitFor(() => game.Tree("ShipyardUI").Contains("EditShipButton [button]"), 5));
            game.Click("EditShipButton");
            // The picker must hold the newly researched Ballistic1x2 before it is dragged.
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.IsBuildMode && GameObject.Find("_containerRectTransform/Ballistic1x2") != null, 5));
            TapPopups(game);
            Host.TextConsole.Drag(game.Host, Host.TextConsole.Find("_containerRectTransform/Ballistic1x2"), Host.TextConsole.Find("Cell1_2"));
            // The long gun on Cell1_2 takes the places of the two guns on Cell1_2 and Cell1_3, so
            // seven cells become 7 − 2 + 1 = 6.
            Assert.AreEqual(6, ShipyardUI.Instance.CurrentSlot.Main.GetShipSaveData().Cells.Count, "the long gun takes the two guns' place");
            AcceptAndBattle(game, FlowState.Battle2, "the rebuilt ship leads on to the second battle");
            Assert.AreEqual(FlowState.Buy2, State, "the second battle leads on to buying a second ship");
            TapPopups(game);
            game.Click("SellShipButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.Buy && UI.Doors.Instance.IsOpen));
            game.Host.Step(30);
            TapPopups(game);
            // After the first battle's unlock, the buy tab is expected to open on the Dart.
            StringAssert.Contains("Dart", game.Tree("m_shipInfoPanel"), "the buy tab opens on the ship that the new level unlocked");
            game.Click("BuyButton");
            Assert.IsTrue(game.WaitFor(() => State == FlowState.Build3), "buying the second ship leads on to building it");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance != null && ShipyardUI.Instance.CurrentTab == ShipyardTabType.Yard && UI.Doors.Instance.IsOpen, 10));
            TapPopups(game);
            game.Click("EditShipButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.IsBuildMode && GameObject.Find("_containerRectTransform/Ballistic1x1") != null, 5));
            TapPopups(game);
            game.Click("_containerRectTransform/Ballistic1x1"); // the guided tap on a module shows its info
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<ModuleInfoPopup>() != null, 5));
            game.Click("CloseButton");
            game.Host.Step(30);
            // Twelve drags, one per cell, fill the second ship: six guns, two reactors, two
            // engines and two armour pieces, which is 6 + 2 + 2 + 2 = 12.
            foreach (var (module, cell) in new[] { ("Ballistic1x1", "Cell1_2"), ("Ballistic1x1", "Cell1_3"), ("Ballistic1x1", "Cell1_4"), ("Ballistic1x1", "Cell2_2"),
                         ("Ballistic1x1", "Cell2_3"), ("Ballistic1x1", "Cell2_4"), ("Reactor1x1", "Cell1_1"), ("Reactor1x1", "Cell2_1"),
                         ("Engine1x1", "Cell1_0"), ("Engine1x1", "Cell2_0"), ("Armor1x1", "Cell0_1"), ("Armor1x1", "Cell3_1") })
            {
                TapPopups(game);
                Host.TextConsole.Drag(game.Host, Host.TextConsole.Find("_containerRectTransform/" + module), Host.TextConsole.Find(cell));
            }
            Assert.AreEqual(12, ShipyardUI.Instance.CurrentSlot.Main.GetShipSaveData().Cells.Count, "the second ship is filled");
            // After the third battle, the result's OK leads to the name prompt instead of the
            // player menu.
            AcceptAndBattle(game, FlowState.Battle3, "the second ship built leads on to the third battle", SceneName.NamePrompt);
            Assert.AreEqual(FlowState.Nickname, State, "the third battle leads on to the name prompt");
            game.Click("Man");
            // The name prompt here is the same one NewPlayerAtNamePrompt reaches, so TryName works
            // on it unchanged.
            Assert.AreEqual("", TryName(game, "RedAce"));
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.AreEqual(FlowState.AfterFlow, State);
            Assert.AreEqual("RedAce", PlayerData.Instance.Nickname);

            // Restarting in AfterFlow checks that the saved state survives and reopens the player
            // menu.
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.AreEqual(FlowState.AfterFlow, State, "the flow resumes where it was");

            // AfterFlow: the Dart took the Drone's place in the one free slot (the buy tab buys into the
            // shown slot); the first dialog says to tap the arrow, which leads to the locked slot 1, where the
            // second dialog shows, the arrows lock, and the unlock button (50) is the way on.
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<TutorialPopup>() != null && game.Tree("TutorialPopup(Clone)").Contains("Tap the arrow")));
            TapPopups(game);
            var yard = ShipyardUI.Instance;
            // Slot 0 now holds the Dart, which replaced the Drone.
            Assert.AreEqual("Dart", yard.GetShip(0).Blueprint.name);
            // While AfterFlow runs, the yard's battle button and the menu bar are hidden.
            Assert.IsFalse(game.Tree("ShipyardUI").Contains("BattleButton [button]"), "only the slots are open to the player");
            Assert.IsFalse(game.Tree("PlayerMenu").Contains("  m_menuBar"), "the menu bar is hidden");
            Assert.AreEqual("RightArrow", Glow);
            // The arrow moves the yard to slot index 1 and the pulsar on to the unlock button.
            game.Click("RightArrow");
            Assert.AreEqual("UnlockSlotButton", Glow);
            Assert.AreEqual(1, yard.CurrentSlotIndex);
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<TutorialPopup>() != null), "the slot dialog shows");
            TapPopups(game);
            var shipyard = game.Tree("ShipyardUI");
            // Both arrows are locked on this slot, so the 50-cost unlock is the only way on.
            StringAssert.Contains("LeftArrow [button, off]", shipyard);
            StringAssert.Contains("RightArrow [button, off]", shipyard);
            StringAssert.Contains("m_unlockCostText \"50\"", shipyard);
            game.Click("UnlockSlotButton");
            // A destroyed Unity object compares equal to null, so yard == null with a new instance
            // present shows that the yard was rebuilt after the purchase.
            Assert.IsTrue(game.WaitFor(() => State == FlowState.AllDone && yard == null && ShipyardUI.Instance != null && UI.Doors.Instance.IsOpen, 10),
                "the bought slot leads through AlmostDone to AllDone");
            TapPopups(game);
            // Two open slots: the first slot and the one just bought.
            Assert.AreEqual(2, Object.FindObjectOfType<Shipyard>().SlotsOpen);
            Assert.IsFalse(FirstTimeFlow.Instance.fakeStatistics, "the real values show from now on");
            var menu = game.Tree();
            StringAssert.Contains("  m_menuBar", menu);
            // Each menu button must show as a button once the flow is done.
            foreach (var button in new[] { "Shipyard", "Research", "m_socialButton", "m_optionsButton", "m_ffaButton", "_shopButton", "BattleButton" })
            {
                StringAssert.Contains(button + " [button]", menu, "the full menu: " + button);
            }

            // A finished flow must read AllDone again after a restart, not start over.
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.AreEqual(FlowState.AllDone, State, "the finished flow stays finished");
        }

        /// <summary>A swipe on an area, dispatched to it as TextConsole.Click does a tap: down, drag by dx over frames, up.</summary>
        private static void Swipe(GameSession game, GameObject area, float dx)
        {
            // Starts at the area's screen point. The drag is split into eight equal steps of dx /
            // 8, one host step each, so dx = −400 moves 50 pixels left per frame.
            var data = new PointerEventData(EventSystem.current) { position = Host.TextConsole.ScreenOf(area), pressPosition = Host.TextConsole.ScreenOf(area) };
            ExecuteEvents.Execute(area, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(area, data, ExecuteEvents.initializePotentialDrag);
            ExecuteEvents.Execute(area, data, ExecuteEvents.beginDragHandler);
            for (var i = 0; i < 8; i++, game.Host.Step())
            {
                // Setting delta and adding it in one expression gives each drag event both the
                // step and the running position.
                data.position += data.delta = new Vector2(dx / 8, 0);
                ExecuteEvents.Execute(area, data, ExecuteEvents.dragHandler);
            }
            ExecuteEvents.Execute(area, data, ExecuteEvents.endDragHandler);
            ExecuteEvents.Execute(area, data, ExecuteEvents.pointerUpHandler);
        }

        /// <summary>
        /// Returns the first live object of the type, or null when none is shown.
        /// </summary>
        private static T Shown<T>() where T : Object => Object.FindObjectOfType<T>();

        /// <summary>
        /// Waits up to 5 for a dialog whose _messageText is exactly this text, in quotes as the
        /// tree prints it.
        /// </summary>
        private static bool Says(GameSession game, string text) =>
            game.WaitFor(() => Shown<TutorialDialogPopup>() != null && game.Tree("TutorialDialogPopup(Clone)").Contains("_messageText \"" + text + "\""), 5);

        /// <summary>
        /// J31, TutorialManager: a level-4 player past the flow opens the battle selection page; the
        /// game-mode tutorial tells the server (CompleteTutorial), points its hand at the class card,
        /// highlights the card once the player swipes there, and closes on two taps. After a restart
        /// the server's tutorial data has it and it does not show again.
        /// </summary>
        [Test]
        public void GameModeTutorial_PointsAtClassBattles_EndsOnTheTaps_AndStaysDone()
        {
            // Starts at level 4, past the flow, with no opponent passed.
            using var game = BattleTests.Start(4, opponent: null);
            game.Click("BattleButton");
            Assert.IsTrue(Says(game, "New battles are open to you, commander!"), "the tutorial's dialog");
            Host.TextConsole.Click(Shown<TutorialDialogPopup>().gameObject);
            Assert.IsTrue(game.WaitFor(() => Shown<Tutorial.TutorialPointer>() != null), "the hand shows");
            // The hand's private _target is a child of the class card, so its parent's name is
            // checked.
            Assert.AreEqual("ClassCard", Host.Placeholders.Get<Transform>(Shown<Tutorial.TutorialPointer>(), "_target").parent.name);

            // Swiping the Modes area left brings the class card into view. The hand then gives way
            // to the highlight.
            Swipe(game, Host.TextConsole.Find("Modes"), -400);
            Assert.IsTrue(game.WaitFor(() => Shown<Tutorial.TutorialHighlight>() != null && Shown<Tutorial.TutorialPointer>() == null), "swiped to class battles");
            Assert.AreEqual("ClassCard", Host.Placeholders.Get<Transform>(Shown<Tutorial.TutorialHighlight>(), "_target").name);
            // Each dialog must show before its tap. The second tap ends the tutorial.
            foreach (var text in new[] { "Class battles pit your ship against ships of its own class.", "Win more battles to open them." })
            {
                Assert.IsTrue(Says(game, text), text);
                Host.TextConsole.Click(Shown<TutorialDialogPopup>().gameObject);
            }
            Assert.IsTrue(game.WaitFor(() => Shown<TutorialDialogPopup>() == null && Shown<Tutorial.TutorialHighlight>() == null), "done");

            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            // After the restart, the completed tutorial comes back from the server in the player's
            // tutorial data.
            CollectionAssert.Contains(PlayerData.Instance.TutorialData.CompletedTutorials, "Tutorial_GMS", "the server keeps it done");
            BattleTests.ClosePopups(game);
            game.Click("BattleButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.CurrentTab == ShipyardTabType.BattleSelection, 5));
            // The steps give the tutorial time to show if it were going to.
            game.Host.Step(30);
            Assert.IsNull(Shown<TutorialDialogPopup>(), "it does not show again");
        }

        /// <summary>
        /// J31, a situational tutorial: a veteran (level 3, may upgrade modules) opens the tech tab;
        /// the module-upgrades tutorial tells the server (CompleteTutorial), speaks, highlights the
        /// tutorial module's tech, and its last step grants the "ModuleUpgrades" pack
        /// (GrantTutorialResources: 2000 credits and 10 chips, a booster, and the price of Ballistic1x1's next
        /// damage step, the credits shown in a gain popup and in the bar). After a restart it does not run again.
        /// </summary>
        [Test]
        public void ModuleUpgradesTutorial_OnTheTechTab_GrantsItsPackOnTheLastStep_AndStaysDone()
        {
            // Starts a level-3 veteran holding 5000 credits.
            using var game = GameSession.StartVeteran(soft: 5000);
            BattleTests.ClosePopups(game);
            game.Click("Research");
            Assert.IsTrue(Says(game, "Your modules can now be upgraded, commander!"), "the tutorial's dialog");
            Host.TextConsole.Click(Shown<TutorialDialogPopup>().gameObject);
            Assert.IsTrue(Says(game, "Open a researched module to upgrade its parameters."));
            Assert.IsTrue(game.WaitFor(() => Shown<Tutorial.TutorialHighlight>() != null), "the highlight shows");
            // The highlight targets the tech of Ballistic1x2, named directly rather than its
            // parent.
            Assert.AreEqual("TechTreeButtonBallistic1x2", Host.Placeholders.Get<Transform>(Shown<Tutorial.TutorialHighlight>(), "_target").name);
            Host.TextConsole.Click(Shown<TutorialDialogPopup>().gameObject);

            Assert.IsTrue(game.WaitFor(() => Shown<SoftCurrencyGainPopup>() != null), "the pack's credits are shown");
            // "2.200" is 2000 plus the 200 that the step costs. The bar then reads 5000 + 2200 =
            // 7200.
            StringAssert.Contains("2.200", game.Tree("SoftCurrencyGainPopup(Clone)"), "2000 and the price of Ballistic1x1's first damage step");
            Assert.IsTrue(game.WaitFor(() => Shown<SoftCurrencyGainPopup>() == null && game.Tree("CurrencyBar").Contains("m_softText \"7.200\""), 10), "the bar shows the credits");
            Assert.IsNull(Shown<Tutorial.TutorialHighlight>());
            // 11 chips: 10 from the pack and 1 for the step.
            Assert.AreEqual(11, PlayerData.Instance.Chips, "10 and the step's chip");
            CollectionAssert.Contains(PlayerData.Instance.TutorialData.ResourcePacks, "ModuleUpgrades");
            // No module parameter is above level 0, so the pack paid for the step in resources and
            // upgraded nothing.
            Assert.IsFalse(PlayerData.Instance.ModulesData.Modules.Any(m => m.Parameters.Any(x => x.Level > 0)), "the step is paid for, not taken");

            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            CollectionAssert.Contains(PlayerData.Instance.TutorialData.CompletedTutorials, "UpgradeParametersTutorial", "the server keeps it done");
            BattleTests.ClosePopups(game);
            game.Click("Research");
            game.Host.Step(30);
            Assert.IsNull(Shown<TutorialDialogPopup>(), "it does not run again");
            // The balance is still 7200 after the restart, so the pack was not granted a second
            // time.
            Assert.AreEqual(7200, PlayerData.Instance.SoftCurrency);
        }
    }
}
