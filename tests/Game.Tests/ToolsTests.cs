/*
 * End-to-end tests for the developer tools: the cheat panel, the error report uploaded to the
 * server, replay recording switched on in options, and the in-game test runner. The cheat and
 * error tests begin from LoggedIn, which takes a guest from the intro to the player menu. The
 * replay test starts through BattleTests.Start, and the runner test stays on the intro. Each test
 * owns its session through a using declaration, which disposes it when the test ends.
 */
using System.IO;
using System.Linq;
using Data;
using IntegrationTests;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.ReplayRecord;

namespace Game.Tests
{
    /// <summary>J32 cheats, J33 in-game test runner, J34 replay recording, J35 error report.</summary>
    public class ToolsTests
    {
        /// <summary>
        /// Fails the test at once if the intro or the player menu does not arrive. The caller gets
        /// the session undisposed and must dispose it, as every caller here does with using.
        /// </summary>
        private static GameSession LoggedIn()
        {
            var game = GameSession.Start();
            Assert.IsTrue(game.WaitForScene(SceneName.IntroScene));
            game.Click("GuestLogin");
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            return game;
        }

        [Test]
        public void CheatPanel_OffersEveryCheat_ChangesThePlayersValues_AndLevelThreeSkipsTheTutorial()
        {
            using var game = LoggedIn();
            // The panel's input and button, as the player types and taps them.
            void Cheat(string name, string value) => game.Cheat(() =>
            {
                game.Type("CommonTab/" + name + "/Input", value);
                game.Click("CommonTab/" + name + "/Button");
            }, name);
            // Each tab is read as a text tree while it is active. The check against the Other
            // tab's tree proves that the Common tab's Soft label is hidden there.
            game.Click("Cheats");
            var common = game.Tree("CheatPanel");
            game.Click("OtherTabButton");
            var other = game.Tree("CheatPanel");
            StringAssert.DoesNotContain("Label \"Soft\"", other, "one tab shows at a time");
            // Every CheatType enum name, plus two extra labels, must show on one of the two tabs.
            // A cheat type added to the enum therefore fails this test until the panel shows it.
            foreach (var cheat in System.Enum.GetNames(typeof(Server.Request.CheatType)).Concat(new[] { "AddGalacticCoordinates", "ResetSpecialOffers" }))
            {
                StringAssert.Contains($"Label \"{cheat}\"", common + other, "every cheat the code has");
            }
            // Switches back because the Cheat helper types into and clicks CommonTab paths.
            game.Click("CommonTabButton");

            Cheat("Schemes", "Hawk 5");
            Assert.AreEqual(5, PlayerData.Instance.ShipSchemes.Schemes.Single(x => x.Id == "Hawk").Count, "the schemes' data is asked again");
            Cheat("Level", "2");
            // The level cheat's effect on the first-time flow is checked only after the restart
            // has brought the player menu back.
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.AreEqual(FlowState.AllDone, FirstTimeFlow.Instance.GetCurrentState(), "level 3 skips the first-time flow");

            game.Click("Cheats");
            Cheat("Soft", "1000");
            // The new value arrives asynchronously, so it is polled with a limit of 5. The check
            // expects 6000 after adding 1000.
            Assert.IsTrue(game.WaitFor(() => PlayerData.Instance.SoftCurrency == 6000, 5));
            // The bar animates towards the value and prints it with a dot as the thousands
            // separator, so 6000 shows as "6.000".
            Assert.IsTrue(game.WaitFor(() => game.Tree("CurrencyBar").Contains("m_softText \"6.000\"")), "the currency bar counts up to the new value");
            // The output panel sums up level, experience and both currencies after the last cheat.
            StringAssert.Contains("Level 3, exp 0, soft 6000, hard 50", game.Tree("CheatOutput"));
        }

        [Test]
        public void ErrorSender_ReportsTheFirstErrorWithTheLog_OncePerRun()
        {
            using var game = LoggedIn();
            Debug.Log("before the fault");
            Debug.LogError("first fault");
            Debug.LogError("second fault");
            // The log file is written only when the upload reaches the server, so its existence is
            // the signal that the report arrived.
            var log = Path.Combine(game.DataFolder, "client-errors.log");
            Assert.IsTrue(game.WaitFor(() => File.Exists(log)), "UploadClientError reached the server");
            // Extra host steps give a second report time to arrive. The single line checked below
            // then shows that the second error was not sent.
            game.Host.Step(10);

            var lines = File.ReadAllLines(log);
            Assert.AreEqual(1, lines.Length);
            // The one line carries the first error together with the info log written before it.
            StringAssert.Contains("error=first fault", lines[0]);
            StringAssert.Contains("before the fault", lines[0]);
            StringAssert.DoesNotContain("second fault", lines[0]);
        }

        [Test]
        public void ReplayRecording_RecordsABattleOnlyWhenSwitchedOnInOptions()
        {
            using var game = BattleTests.Start();
            // Recording is off by default, so the toggle must be switched on and its warning
            // confirmed before the battle.
            Assert.IsFalse(Settings.RecordingEnabled, "off by default");
            game.Click("m_optionsButton");
            game.Click("m_recordingToggle");
            game.Click("Yes"); // the recording warning
            Assert.IsTrue(Settings.RecordingEnabled);

            game.Click("Shipyard");
            game.Click("BattleButton");
            Assert.IsTrue(game.WaitForScene(SceneName.RerollScene));
            game.Host.Step(5);
            game.Click("Fight");
            // The CheckRecordingId preference reads 1 while recording runs in the battle scene. It
            // falls back to 0 once the result shows.
            Assert.IsTrue(game.WaitFor(() => PlayerPrefs.GetInt("CheckRecordingId") == 1 && GameSession.Scene == nameof(SceneName.BattleScene)), "recording started with the battle");
            BattleTests.FightToResult(game);
            Assert.IsTrue(ReplayRecordManager.Instance.IsRecorded());
            Assert.AreEqual(0, PlayerPrefs.GetInt("CheckRecordingId"), "recording stopped with the result");
        }

        /// <summary>
        /// J33: the runner's first line, started on the intro screen, plays the first-time flow through the
        /// host's objects: taps, drags onto the ship's cells, typing the name, waits.
        /// </summary>
        [Test]
        public void TestRunner_ListsTheScenarios_AndItsFirstLinePlaysTheFirstTimeFlowFromTheIntro()
        {
            using var game = GameSession.Start();
            Assert.IsTrue(game.WaitForScene(SceneName.IntroScene));
            game.Click("TestRunner");
            // Each line's label comes from its Text child. AreEquivalent ignores order, so exactly
            // these three names must show, with no extras.
            var lines = Object.FindObjectsOfType<InGameTestLine>().Select(l => l.GetComponentInChildren<Text>().text);
            CollectionAssert.AreEquivalent(new[] { "TutorialScenario", "RunSingleBattle", "RunBattles(5)" }, lines);

            var line = Object.FindObjectsOfType<InGameTestLine>().First(l => l.GetComponentInChildren<Text>().text == "TutorialScenario");
            // The line is picked by its label, and its Button child is clicked through the host
            // console.
            Host.TextConsole.Click(line.GetComponentInChildren<Button>().gameObject);
            // The limit of 120 is far above the other waits here, because the run plays the whole
            // first-time flow.
            Assert.IsTrue(game.WaitFor(() => game.Tree("TestLog").Contains("TutorialScenario completed!"), 120));
            StringAssert.DoesNotContain("threw an exception", game.Tree("TestLog"));
            Assert.AreEqual(FlowState.AllDone, FirstTimeFlow.Instance.GetCurrentState(), "the flow is done");
            // Two open slots show that the flow's final step, buying a yard slot, was played.
            Assert.AreEqual(2, Object.FindObjectOfType<Shipyard>().SlotsOpen, "the yard's slot is bought");
            StringAssert.StartsWith("bot#", PlayerData.Instance.Nickname, "the name prompt took the bot's name");
        }
    }
}
