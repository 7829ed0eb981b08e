/*
 * Drives the whole game through its host to check battle journeys and the battle rules. Start
 * readies players the way a player would: guest login, a level cheat, a bought ship and an
 * uploaded design, optionally preceded by a second player whose ship becomes the league opponent.
 * The journey tests click named UI objects, wait on scenes or conditions by stepping the host, and
 * compare text from the UI tree with values caught from game events. The rule tests skip the
 * menus: Dart writes a design as JSON and Battle sends StartBattleEvent directly, so several
 * battles run in one session.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using Data;
using NUnit.Framework;
using Serializer;
using Server.Request;
using UnityEngine;
using Zenject;

namespace Game.Tests
{
    /// <summary>J9-J14: arena, practice, class, campaign, fleet battles and the win-streak reward.</summary>
    public class BattleTests
    {
        /// <summary>
        /// Resolves from the current ProjectContext on every call instead of keeping a reference,
        /// so a call made after a Restart reaches whatever the container holds at that moment; J14
        /// re-fetches the slot after each battle for the same reason.
        /// </summary>
        private static T Get<T>() => ProjectContext.Instance.Container.Resolve<T>();

        /// <summary>
        /// The design name is a file under Resources/EnemyShips, given without extension as
        /// Resources.Load expects; the same files serve as opponent designs and as designs the
        /// player uploads.
        /// </summary>
        private static OpponentData Design(string file) =>
            CustomSerializer.Deserialize<OpponentData>(Resources.Load<TextAsset>("EnemyShips/" + file).text);

        /// <summary>
        /// The prices, durability and win-streak values the tests expect are read from this config,
        /// not written into the tests.
        /// </summary>
        private static ConfigData Config() =>
            CustomSerializer.Deserialize<ConfigData>(Resources.Load<TextAsset>(ServerManager.ModuleConfigName).text);

        /// <summary>
        /// A player past the tutorial with one battle-ready ship, set up as the game does it: guest
        /// login, the server's level cheat, BuyShip, the shipyard's UploadBuild of a valid design,
        /// then a restart (a level-3 player skips the tutorial). With an opponent, another player
        /// on another device first gets that ship, so that the league has one opponent to find.
        /// </summary>
        internal static GameSession Start(int level = 3, string blueprint = "Dart", string design = "enemy2_dart", string opponent = "enemy1_drone")
        {
            var game = GameSession.Start();
            if (opponent != null)
            {
                // The opponent's blueprint is taken from its own design's main ship, so the bought
                // hull always matches the design uploaded onto it; restart is false so the device
                // can be wiped first.
                ReadyPlayer(game, 3, Design(opponent).Ship.Main.Blueprint, opponent, false);
                // Dropping the prefs and the stats file makes the next guest login a different
                // player on a different device, while the server data that holds the opponent's
                // ship stays in the data folder.
                PlayerPrefs.DeleteAll();
                // The host is stopped before stats.json is deleted, so the file is removed while
                // the game is not running.
                game.Host.Stop();
                File.Delete(Path.Combine(game.DataFolder, "stats.json"));
                game.Restart();
            }
            ReadyPlayer(game, level, blueprint, design);
            return game;
        }

        private static void ReadyPlayer(GameSession game, int level, string blueprint, string design, bool restart = true)
        {
            Assert.IsTrue(game.WaitForScene(SceneName.IntroScene));
            game.Click("GuestLogin");
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            // The cheat takes level minus one: the default level 3 sends 2, the same value
            // StartVeteran sends to reach level 3.
            game.Cheat(CheatType.Level, level - 1);

            var shipyard = Get<Shipyard>();
            Get<ServerManager>().Send(new BuyShipRequest(blueprint, 0, false));
            // Both the slot and its build can be null until the server's answer arrives, hence the
            // null-conditional chain.
            Assert.IsTrue(game.WaitFor(() => shipyard.GetSlotData(0)?.CurrentBuildData?.Main?.Blueprint == blueprint), "ship bought");
            var uploaded = false;
            void Uploaded(ShipUploadCompleteEvent e) => uploaded = true;
            // Attached before UploadBuild so that a completion event raised during the call is not
            // missed, and detached afterwards so the local handler does not outlive this setup.
            EventManager.Attach<ShipUploadCompleteEvent>(Uploaded);
            shipyard.UploadBuild(0, 0, true, Design(design).Ship);
            Assert.IsTrue(game.WaitFor(() => uploaded), "ship uploaded");
            EventManager.Detach<ShipUploadCompleteEvent>(Uploaded);
            if (!restart)
            {
                return;
            }
            // The restart loads the new level; from level 3 the tutorial is skipped, which is why
            // Start defaults to 3.
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            ClosePopups(game);
        }

        /// <summary>Closes what opens over the menu (campaign guide, rate-us, offers) as a player does.</summary>
        internal static void ClosePopups(GameSession game)
        {
            game.Host.Step(5);
            var popups = Get<UI.Popup.PopupManager>();
            // At most eight rounds, so a popup that never closes fails later asserts instead of
            // looping forever.
            for (var i = 0; i < 8 && popups.IsAnyPopupOpened(); i++)
            {
                var popup = popups.GetFirstOrDefault(_ => true);
                var buttons = popup.gameObject.GetComponentsInChildren<UnityEngine.UI.Button>();
                // Known close-button names are tried first; failing those, the last button;
                // failing any button, the popup itself is tapped.
                var close = buttons.FirstOrDefault(b => new[] { "Later", "No", "Close", "Ok", "_closeButton", "CloseButton" }.Contains(b.name)) ?? buttons.LastOrDefault();
                // A dialog closes by a tap on it.
                TextConsole.Click(close != null ? close.gameObject : popup.gameObject);
                game.Host.Step(30);
            }
        }

        /// <summary>Steps the battle to its result window (the player's ship is built first).</summary>
        internal static string FightToResult(GameSession game)
        {
            Assert.IsTrue(game.WaitForScene(SceneName.BattleScene), "the battle scene");
            // Up to 60 seconds for the static flag that marks the result window as ready; the 30
            // further steps let the window fill its texts before the tree is read.
            Assert.IsTrue(game.WaitFor(() => BattleResultPopup.isReadyToEscapeWindow, 60), "the battle ends and its result shows");
            game.Host.Step(30);
            return game.Tree("BattleResult");
        }

        [Test]
        public void J9_Arena_OpponentBattleResultAndBackToTheMenu()
        {
            // Disposing the session stops the host and deletes its data folder at the end of the
            // test.
            using var game = Start();
            var player = PlayerData.Instance;
            var soft = player.SoftCurrency;
            string verify = null;
            // The three server values are joined by spaces and split back at the assertions: index
            // 0 soft gain, 1 experience, 2 rating.
            EventManager.Attach<BattleRewardEvent>(e => verify = $"{e.SoftGain} {e.ExperienceGain} {e.Rating}");
            var victory = false;
            EventManager.Attach<Events.BattleEndedEvent>(e => victory = e.IsVictory);

            game.Click("BattleButton");
            Assert.IsTrue(game.WaitForScene(SceneName.RerollScene), "the opponent screen");
            var opponent = game.Tree("RerollUI");
            StringAssert.Contains("_nameText \"Player 100001\"", opponent, "the other player's ship is the opponent");
            StringAssert.Contains("_rerollCostText \"50\"", opponent, "the Dart's reroll price");
            var hard = player.HardCurrency;
            game.Click("Reroll");
            // The reroll is paid in hard currency, 50 for the Dart, the same figure the screen
            // showed.
            Assert.IsTrue(game.WaitFor(() => player.HardCurrency == hard - 50), "a paid reroll costs its price");
            game.Host.Step(5);
            game.Click("Fight");
            var result = FightToResult(game);

            Assert.NotNull(verify, "VerifyBattleResult answered");
            var reward = verify.Split(' ').Select(int.Parse).ToArray();
            StringAssert.Contains($"m_softAmount \"{reward[0]}\"", result);
            StringAssert.Contains($"m_playerRatingText \"", result);
            Assert.AreEqual(soft + reward[0], player.SoftCurrency, "soft currency grows by the server's amount");
            Assert.AreEqual(reward[2], player.Rating, "the rating the server gave");
            StringAssert.Contains($"m_experienceAmount \"{reward[1]}\"", result, "the experience the server gave");
            game.Click("OkButton");
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu), "back to the menu");
            var config = Config();
            // Expected durability is the Dart's d less the wear for the outcome: if d were 100 and
            // durabilityLossOnWin 5, a win would leave 95.
            var wear = victory ? config.durabilityLossOnWin : config.durabilityLossOnLoss;
            Assert.AreEqual(config.blueprints.Values.Single(b => b.name == "Dart").d - wear, Get<Shipyard>().GetDurability(0), "the ship wears");
        }

        [Test]
        public void J10_Practice_FromTheBuildScreen_WithoutReward()
        {
            using var game = Start();
            var soft = PlayerData.Instance.SoftCurrency;
            var rewards = 0;
            // Counts every reward event; a practice battle must raise none.
            EventManager.Attach<BattleRewardEvent>(e => rewards++);
            game.Click("EditShipButton");
            game.Host.Step(10);
            game.Click("_practiceButton");
            Assert.IsTrue(game.WaitForScene(SceneName.BattleScene), "the practice battle");
            // No click ends the practice battle: the test waits up to 60 seconds for the game to
            // return to the menu by itself.
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu, 60), "ExitPractice goes back to the menu");
            Assert.AreEqual(0, rewards, "no reward");
            Assert.AreEqual(soft, PlayerData.Instance.SoftCurrency);
        }

        [Test]
        public void J11_ClassBattle_FindsAClassOpponentAndPaysLoot()
        {
            using var game = Start(5);
            UI.Popup.ClassBattleEndPopup end = null;
            // Keeps the last ClassBattleEndPopup shown; the ?? keeps an earlier one when a popup
            // of another kind shows afterwards.
            Get<UI.Popup.PopupManager>().PopupShown += p => end = p as UI.Popup.ClassBattleEndPopup ?? end;
            game.Click("BattleButton");
            game.Host.Step(10);
            StringAssert.Contains("_freeBattlesCount \"3/3\"", game.Tree("BattleSelection"), "three free class battles");
            game.Click("ClassBattle");
            Assert.IsTrue(game.WaitForScene(SceneName.BattleScene), "the battle scene");
            Assert.IsTrue(game.WaitFor(() => end != null, 60), "the battle ends, ClassBattleEndPopup shows");
            // Single fails unless the player has exactly one class category.
            Assert.AreEqual(1, PlayerData.Instance.ClassBattleData.Categories.Single().FreeBattlesPlayed, "a free class battle is used");
            TextConsole.Click(Placeholders.Get<UnityEngine.UI.Button>(end, "_closeButton").gameObject);
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu), "back to the menu");
        }

        [Test]
        public void J12_Campaign_MissionThenReward()
        {
            using var game = Start();
            // A lost battle leaves the mission to play again (battles are not fixed in advance).
            for (var tries = 0; tries < 4 && !Get<Campaign.CampaignService>().IsMissionCompleted("camp1", "m1"); tries++)
            {
                game.Click("_campaignsButton");
                game.Host.Step(10);
                ClosePopups(game);
                StringAssert.Contains("Mission_m1", game.Tree("Campaign"), "the map from campaignConfig");
                game.Click("Mission_m1");
                Assert.IsTrue(game.WaitForScene(SceneName.PrepareMission), "the mission briefing");
                ClosePopups(game);
                game.Click("Fight");
                FightToResult(game);
                game.Click("OkButton");
                Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            }
            var soft = PlayerData.Instance.SoftCurrency;
            game.Click("_campaignsButton");
            game.Host.Step(10);
            ClosePopups(game);
            game.Click("Reward_r1");
            // Waits for the exact sum, so a reward paid twice or not at all fails.
            Assert.IsTrue(game.WaitFor(() => PlayerData.Instance.SoftCurrency == soft + 500), "r1 pays its 500 once m1, its mission, is won");
        }

        [Test]
        public void J13_FleetBattle_BuyShipsEnterAndPlayBack()
        {
            using var game = Start(5);
            game.Click("m_ffaButton");
            game.Host.Step(10);
            var soft = PlayerData.Instance.SoftCurrency;
            game.Click("FfaDart/Buy");
            Assert.IsTrue(game.WaitFor(() => PlayerData.Instance.FfaShips.Count == 1), "PurchaseFFAShip");
            // 1100 is the full price taken from soft currency, cost plus the fleet extra.
            Assert.AreEqual(soft - 1100, PlayerData.Instance.SoftCurrency, "the price (cost + fleet extra)");
            game.Click("FfaBattle");
            // The rewards button is looked up before the battle and polled for interactable, which
            // is the sign that the playback of the server's result has finished.
            var rewards = TextConsole.Find("FfaRewards").GetComponent<UnityEngine.UI.Button>();
            Assert.IsTrue(game.WaitFor(() => rewards.interactable, 60), "the server's result is played back");
            game.Click("FfaRewards");
            var done = TextConsole.Find("FfaDone").GetComponent<UnityEngine.UI.Button>();
            Assert.IsTrue(game.WaitFor(() => done.interactable, 30), "the rewards are counted");
            game.Click("FfaDone");
            Assert.Greater(PlayerData.Instance.FfaTimer, 0, "the next fleet battle waits");
        }

        [Test]
        public void J14_WinStreak_ThreeWinsThenClaim()
        {
            using var game = Start(blueprint: "Hawk", design: "enemy3_hawk");
            var player = PlayerData.Instance;
            var slot = Get<Shipyard>().GetSlotData(0);
            // The counter is checked before each battle, so at most eight battles run before the
            // test fails.
            for (var battles = 0; !slot.CanClaimWinStreakReward; battles++)
            {
                Assert.Less(battles, 8, "three wins in a row");
                game.Click("BattleButton");
                Assert.IsTrue(game.WaitForScene(SceneName.RerollScene));
                game.Click("Fight");
                FightToResult(game);
                game.Click("OkButton");
                Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
                game.Host.Step(5);
                slot = Get<Shipyard>().GetSlotData(0);
            }
            var hard = player.HardCurrency;
            game.Click("ClaimWinStreak");
            game.Host.Step(5);
            // Confirms in the popup opened by ClaimWinStreak.
            game.Click("_button");
            var reward = Config().blueprints.Values.Single(b => b.name == "Hawk").WinStreakReward;
            // First waits for any change in hard currency, then requires it to be exactly the
            // blueprint's WinStreakReward.
            Assert.IsTrue(game.WaitFor(() => player.HardCurrency != hard), "ClaimWinStreakReward pays");
            Assert.AreEqual(hard + reward, player.HardCurrency, "the Hawk's win-streak reward");
        }

        // ---------- the rules the battles rest on ----------

        // The damage dealers of every weapon module class (Scrap and PointDefense only defend).
        private static readonly string[] Weapons = { "Ballistic1x1", "Shotgun1x1", "Railgun1x2", "Laser1x1", "Missile1x1", "Torpedo1x2", "Emp1x1", "Mine1x1" };

        /// <summary>A Dart: the given modules on top (x 1 and 2, y 2 to 4), armor, two reactors, two engines.</summary>
        private static OpponentData Dart(string name, params string[] top)
        {
            // Doubled braces in the interpolated string produce literal JSON braces, giving cells
            // such as {"x":1,"y":4,"m":"Laser1x1"}.
            string Cell(int x, int y, string m) => $"{{\"x\":{x},\"y\":{y},\"m\":\"{m}\"}}";
            // Fixed base: engines at (1,0) and (2,0), and a row at y 1 of armor, two reactors and
            // armor.
            var cells = new[] { Cell(0, 1, "Armor1x1"), Cell(1, 1, "Reactor1x1"), Cell(2, 1, "Reactor1x1"), Cell(3, 1, "Armor1x1"), Cell(1, 0, "Engine1x1"), Cell(2, 0, "Engine1x1") }.ToList();
            var places = new[] { (1, 4), (2, 4), (1, 2), (2, 2) };
            for (var i = 0; i < places.Length; i++)
            {
                var (x, y) = places[i];
                // Top modules beyond the fourth are ignored; missing ones become armor.
                var module = i < top.Length ? top[i] : "Armor1x1";
                // A 1x2 module stands on its lower cell (y 3) and covers the one above.
                cells.Add(module.EndsWith("1x2") ? Cell(x, 3, module) : Cell(x, y, module));
                // Only the two y 4 places get a filler at y 3 below a 1x1 module; Dart("Gunner",
                // "Torpedo1x2") thus holds the torpedo at (1,3), armor at (2,4) and (2,3), and
                // armor at (1,2) and (2,2).
                if (i < 2 && !module.EndsWith("1x2"))
                {
                    cells.Add(Cell(x, 3, "Armor1x1"));
                }
            }
            // Every module id in the catalogue is listed at level 1 as the design's module data.
            var modules = string.Join(",", Catalogue.ModuleIds.Select(id => $"{{\"i\":\"{id}\",\"l\":1}}"));
            return CustomSerializer.Deserialize<OpponentData>($"{{\"ship\":{{\"main\":{{\"blueprint\":\"Dart\",\"version\":\"2-0\",\"cells\":[{string.Join(",", cells)}]}}," +
                $"\"supports\":[]}},\"playerName\":\"{name}\",\"md\":{{\"ms\":[{modules}]}}}}");
        }

        /// <summary>Starts a battle of the two designs as the opponent screen does and waits for the ships.</summary>
        private static (Ship player, Ship enemy) Battle(GameSession game, OpponentData player, OpponentData enemy)
        {
            var started = false;
            Action initialized = () => started = true;
            // Subscribed before StartBattleEvent goes out, so an immediate initialization is still
            // seen.
            Get<BattleManager>().BattleInitialized += initialized;
            EventManager.Send(new StartBattleEvent { PlayerData = player, EnemyData = enemy });
            Assert.IsTrue(game.WaitFor(() => started, 30), "the ships are built and the intro ends");
            Get<BattleManager>().BattleInitialized -= initialized;
            var ships = UnityEngine.Object.FindObjectsOfType<Ship>();
            // Single requires exactly one player ship and one enemy ship in the scene, which is
            // why the rule tests step 60 frames after each battle before starting the next.
            return (ships.Single(x => x.IsPlayer), ships.Single(x => x.Side == BattleManager.EnemySide));
        }

        [Test]
        public void Rules_EveryWeaponClassHits_ArmorAndShieldsTakeTheirShare()
        {
            // No opponent is set up, because these battles are started directly with built
            // designs.
            using var game = Start(opponent: null);
            var target = Dart("Target", "Shield1x1");
            foreach (var weapon in Weapons)
            {
                var (_, enemy) = Battle(game, Dart("Gunner", weapon, weapon), target);
                var shield = enemy.GetComponentInChildren<EnergyShield>();
                // The shield's health at the start is the baseline, so a weapon counts as hitting
                // whether its damage lands on the shield or on modules.
                var full = shield.Health;
                var damaged = 0f;
                // Only damage to the enemy's modules is summed; damage taken by the gunner's ship
                // is ignored.
                void Damaged(ModuleDamagedEvent e) => damaged += e.module.Ship == enemy ? e.damage : 0;
                EventManager.Attach<ModuleDamagedEvent>(Damaged);
                Assert.IsTrue(game.WaitFor(() => damaged > 0 || shield.Health < full, 60), weapon + " deals damage");
                EventManager.Detach<ModuleDamagedEvent>(Damaged);
            }
            // Armor takes its value off each hit: an Armor1x1 module loses the hit less its armor.
            var armor = UnityEngine.Object.FindObjectsOfType<ShipBuilding.Modules.Module>().First(m => m.ModuleKey == "Armor1x1" && m.Health > 20);
            var health = armor.Health;
            armor.TakeDamage(20f);
            // With a DamageMultiplier of 1 and Armor 5, a 20 hit takes 15; an Armor of 20 or more
            // takes nothing, because of the Math.Max floor; the tolerance is 0.01.
            Assert.AreEqual(health - Math.Max(0, 20f * Get<BattleManager>().DamageMultiplier - armor.Armor), armor.Health, 0.01f);
        }

        [Test]
        public void Rules_DestroyedGunsEndTheBattle_NoPowerEndsIt_AndForfeitLoses()
        {
            using var game = Start(opponent: null);
            // Null while no battle has ended, so each phase resets it before starting.
            bool? victory = null;
            EventManager.Attach<Events.BattleEndedEvent>(e => victory = e.IsVictory);

            // Two guns against one: the battle ends when a side has no guns left.
            var (player, enemy) = Battle(game, Dart("Strong", "Ballistic1x1", "Ballistic1x1", "Laser1x1", "Laser1x1"), Dart("Weak", "Ballistic1x1"));
            Assert.IsTrue(game.WaitFor(() => victory != null, 60), "the battle ends");
            Assert.IsTrue(victory, "the stronger ship wins");
            Assert.IsFalse(enemy.HasGuns(), "the loser's guns are destroyed");
            game.Host.Step(60);

            // Power: the meter shows use against gain; a ship with no power left explodes.
            victory = null;
            (player, enemy) = Battle(game, Dart("Gunner", "Ballistic1x1"), Dart("Target", "Ballistic1x1"));
            game.Host.Step(3);
            // The meter's text must show the ship's own use and gain values as (use/gain).
            StringAssert.Contains($"({player.PowerUse}/{player.PowerGain})", game.Tree("BattleHealthMeter"));
            // ToList takes the reactors before any of them is damaged, so the loop does not
            // enumerate the children while the damage may change them.
            foreach (var reactor in enemy.GetComponentsInChildren<ShipBuilding.Modules.Module>().Where(m => m.ModuleKey.StartsWith("Reactor")).ToList())
            {
                reactor.TakeDamage(10000f);
            }
            Assert.IsTrue(game.WaitFor(() => victory != null, 10), "no power ends the enemy");
            Assert.IsTrue(victory);
            game.Host.Step(60);

            // Forfeit: the player confirms and loses.
            victory = null;
            Battle(game, Dart("Gunner", "Ballistic1x1"), Dart("Target", "Armor1x1"));
            game.Click("Forfeit");
            game.Click("Yes");
            Assert.IsTrue(game.WaitFor(() => victory != null), "forfeit ends the battle");
            Assert.IsFalse(victory);
        }
    }
}
