using System.IO;
using Data;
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
        private static void NewPlayerAtNamePrompt(GameSession game)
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
    }
}
