using System.IO;
using System.Linq;
using Data;
using UI;
using UI.Popup;
using NUnit.Framework;
using UnityEngine;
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
            FirstTimeFlow.Instance.SetState(FlowState.Nickname);
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.NamePrompt), "the flow resumes at the name prompt");
        }

        private static string TryName(GameSession game, string name)
        {
            game.Type("NamePrompt", name);
            game.Click("Confirm");
            var errorText = GameObject.Find("m_errorText").GetComponent<Text>();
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

            Assert.AreEqual("Choose a gender.", TryName(game, "Ace"));
            game.Click("Man");
            Assert.AreEqual("The name is too short.", TryName(game, ""));
            Assert.AreEqual("The name is too short.", TryName(game, "Al"));
            Assert.AreEqual("The name cannot contain spaces.", TryName(game, "Red Ace"));
            Assert.AreEqual("The name cannot contain \"admin\".", TryName(game, "4dm1nAce"), "digits read as letters");
            Assert.AreEqual("The name \"captain\" is not allowed.", TryName(game, "Captain"));

            Assert.AreEqual("", TryName(game, "RedAce"));
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu), "a real name leads to the player menu");
            Assert.AreEqual("RedAce", PlayerData.Instance.Nickname);
            Assert.AreEqual(FlowState.AfterFlow, FirstTimeFlow.Instance.GetCurrentState());

            // Another install on the same server: a second account may not take the name.
            PlayerPrefs.DeleteAll();
            File.Delete(Path.Combine(game.DataFolder, "stats.json"));
            game.Restart();
            NewPlayerAtNamePrompt(game);
            game.Click("Woman");
            Assert.AreEqual("This name is taken.", TryName(game, "redace"));
            Assert.AreEqual(nameof(SceneName.NamePrompt), GameSession.Scene);
        }

        /// <summary>Taps every open tutorial popup away (a tap anywhere on it closes it).</summary>
        private static void TapPopups(GameSession game)
        {
            for (var i = 0; i < 5 && Object.FindObjectOfType<TutorialPopup>() != null; i++)
            {
                Host.TextConsole.Click(Object.FindObjectOfType<TutorialPopup>().gameObject);
                game.Host.Step(30);
            }
        }

        private static FlowState State => FirstTimeFlow.Instance.GetCurrentState();

        /// <summary>
        /// J31 as far as the screens allow: Buy1 (dialog) → the bought Drone → Build1, the first
        /// guided module placed; the state is kept in "ftf" and survives a restart. (Further on,
        /// the guided Reactor1x1 is not placed by a drag yet: see the closing report.)
        /// </summary>
        [Test]
        public void FirstTimeFlow_LeadsANewPlayerFromBuyingToBuilding_AndResumesAfterARestart()
        {
            using var game = GameSession.Start();
            Assert.IsTrue(game.WaitForScene(SceneName.IntroScene));
            game.Click("GuestLogin");
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.AreEqual(FlowState.Buy1, State);
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<TutorialPopup>() != null, 5), "the first dialog shows");
            TapPopups(game);
            ShipyardTests.BuyShip(game, ShipClass.Fighter);
            Assert.IsTrue(game.WaitFor(() => State == FlowState.Build1, 5), "buying the ship leads on to building it");

            TapPopups(game);
            Assert.IsTrue(game.WaitFor(() => game.Tree("Shipyard").Contains("m_editButton [button]"), 5));
            game.Click("m_editButton");
            Assert.IsTrue(game.WaitFor(() => ShipyardUI.Instance.IsBuildMode && GameObject.Find("Ballistic1x1") != null, 5));
            TapPopups(game);
            Host.TextConsole.Drag(game.Host, Host.TextConsole.Find("Ballistic1x1"), Host.TextConsole.Find("Cell1_2"));
            Assert.AreEqual(1, ShipyardUI.Instance.CurrentSlot.Main.GetShipSaveData().Cells.Count, "the guided gun is placed");
            Assert.AreEqual(1, FirstTimeFlow.Instance.data.shipBuildIndex);

            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.AreEqual(FlowState.Build1, State, "the flow resumes where it was");
        }
    }
}
