/*
 * Starts a game session, logs in as a guest from the intro scene, and checks the player menu's
 * currency bar and shipyard tab. It then restarts and checks that the same account opens straight
 * on the player menu without passing through the intro. The using declaration disposes the session
 * when the test ends.
 */
using System.Collections.Generic;
using Data;
using NUnit.Framework;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    /// <summary>J1: start, guest login, the player menu, and a returning player.</summary>
    public class StartTests
    {
        [Test]
        public void GuestLogin_ReachesThePlayerMenu_AndAReturningPlayerGoesStraightThere()
        {
            using var game = GameSession.Start();
            Assert.IsTrue(game.WaitForScene(SceneName.IntroScene), "the intro shows on the first run");

            game.Click("GuestLogin");

            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu), "guest login leads to the player menu");
            // Read before the restart so that the account can be compared with the one loaded
            // afterwards.
            var playerId = PlayerData.Instance.PlayerId;
            var currencies = game.Tree("CurrencyBar");
            StringAssert.Contains($"m_softText \"{PlayerData.Instance.SoftCurrency}\"", currencies, "the soft currency shows");
            StringAssert.Contains($"m_hardText \"{PlayerData.Instance.HardCurrency}\"", currencies, "the hard currency shows");
            StringAssert.Contains("Shipyard", game.Tree("PlayerMenu"), "the shipyard tab is there");

            // Scene names are collected through sceneLoaded only around the restart. Removing the
            // handler after the wait keeps later loads out of the list.
            var scenes = new List<string>();
            void Loaded(Scene scene, LoadSceneMode mode) => scenes.Add(scene.name);
            SceneManager.sceneLoaded += Loaded;
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu), "a returning player goes to the player menu");
            SceneManager.sceneLoaded -= Loaded;

            CollectionAssert.DoesNotContain(scenes, nameof(SceneName.IntroScene));
            Assert.AreEqual(playerId, PlayerData.Instance.PlayerId, "the same account");
        }
    }
}
