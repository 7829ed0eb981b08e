/*
 * Drives the game's economy flows end to end through a GameSession: each test starts a player,
 * clicks UI objects by name, steps the host, and then waits on the text dump from game.Tree or on
 * PlayerData.Instance fields. Shared helpers open a popup and wait for its component, wait for
 * text in the player menu, close popups with the escape key, and find exchange packs by their
 * reward text. Several tests first change process-wide state: static flags, an environment
 * variable, StandInStore.NextPurchasePays, the server's day length or its rejection count. The
 * TearDown puts each of these back, so one test's setting does not leak into the next. Within a
 * test the steps run in order, and each one waits for the previous reply before asserting on the
 * next.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Cheats;
using Data;
using Facebook.Unity;
using Host;
using Newtonsoft.Json.Linq;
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
        /// <summary>
        /// Most tests start from this session; the two numbers are passed to
        /// GameSession.StartVeteran as they stand.
        /// </summary>
        private static GameSession Veteran() => GameSession.StartVeteran(5000, 50);

        /// <summary>
        /// The singleton is read again on every access, so assertions see the data as it is at that
        /// moment, even after the game has reloaded it.
        /// </summary>
        private static PlayerData Player => PlayerData.Instance;

        /// <summary>
        /// Clicks the named button, waits until an object of type T exists in the scene, and fails
        /// with the given message or with T's name. It then steps the host twice before the caller
        /// reads or clicks inside the popup.
        /// </summary>
        private static void Open<T>(GameSession game, string button, string message = null) where T : Object
        {
            game.Click(button);
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<T>() != null), message ?? typeof(T).Name);
            game.Host.Step(2);
        }

        /// <summary>
        /// Waits until the PlayerMenu's tree text contains the string. Callers pass names with the
        /// state suffix, such as "[button]" or "[button, off]", so the button's enabled state is
        /// checked as well as its presence.
        /// </summary>
        private static bool Shown(GameSession game, string text) => game.WaitFor(() => game.Tree("PlayerMenu").Contains(text));

        /// <summary>
        /// The app opened through the starter offer's link (GAME_APP_LINK) by a veteran who then connects
        /// Facebook in Options: the reloaded menu's deep-link handler asks the SDK for the link (once a
        /// process), and the menu shows the offer with its time.
        /// </summary>
        private static GameSession FromOfferLink(System.Action<GameSession> serverSetup = null)
        {
            // A new process: the SDK not yet initialized, the link not yet asked for.
            typeof(FB).GetProperty(nameof(FB.IsInitialized)).SetValue(null, false);
            // Clears the deep-link handler's private static _checked flag. Without this, a link
            // asked for by an earlier test in the same process would keep the handler from asking
            // again.
            typeof(Tracking.FBDeepLink).GetField("_checked", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // The link arrives through this environment variable; Defaults sets it back to null
            // after each test.
            System.Environment.SetEnvironmentVariable("GAME_APP_LINK", "spacearena://open?offer=starter");
            var game = Veteran();
            // The setup runs after the player starts but before Facebook is connected, so any
            // server config change is in place when the reloaded menu fetches the offer.
            serverSetup?.Invoke(game);
            SocialTests.ConnectInOptions(game, "FacebookButton");
            // The pattern needs SpecialOfferButton followed by its _animator and a _timeLeft whose
            // text starts with a digit, so it only matches once the timer shows a value. The \s+
            // between entries lets the match cross the dump's line breaks.
            Assert.IsTrue(game.WaitFor(() => System.Text.RegularExpressions.Regex.IsMatch(game.Tree(), "SpecialOfferButton \\[button\\]\\s+_animator\\s+_timeLeft \"\\d")), "the offer opens");
            return game;
        }

        /// <summary>
        /// Runs after every test, pass or fail. It undoes the process-wide state the tests set: the
        /// link variable, FB's link URL and login, paid purchases, the server's day length and the
        /// rejected verifications. A NextPurchasePays left true would otherwise make the next
        /// test's unpaid purchase succeed.
        /// </summary>
        [TearDown]
        public void Defaults()
        {
            System.Environment.SetEnvironmentVariable("GAME_APP_LINK", null);
            FB.StandInAppLinkUrl = null;
            FB.LogOut();
            StandInStore.NextPurchasePays = false;
            GameServer.Rules.DaySeconds = GameServer.Rules.DefaultDaySeconds;
            GameServer.GameServer.RejectedVerifications = 0;
        }

        [Test]
        public void J15_Shop_ShowsCataloguePrices_UnpaidPurchaseFailsAndGrantsNothing_PaidOneGrantsTheBundle()
        {
            // The session is disposed when the test ends, pass or fail.
            using var game = Veteran();
            Open<UI.Popup.ShopPopup>(game, "_shopButton");
            var shop = game.Tree("ShopPopup(Clone)");
            // The tree dump lists each entry as a name followed by its quoted text, for example
            // _hard "550".
            StringAssert.Contains("_hard \"550\"", shop, "the bundle's hard amount from the settings");
            StringAssert.Contains("_price \"4.99 USD\"", shop, "the price from the store catalogue");
            var hard = Player.HardCurrency;

            // NextPurchasePays is false here, its TearDown default, so this first purchase fails.
            // The wait accepts either the %PURCHASE_FAILED key or its translated text.
            game.Click("usd4(Clone)");
            Assert.IsTrue(game.WaitFor(() => game.Tree().Contains("%PURCHASE_FAILED") || game.Tree().Contains("Purchase failed")), "the failure popup shows");
            // The ten steps give any late grant time to arrive before checking that the currency
            // did not change.
            game.Host.Step(10);
            Assert.AreEqual(hard, Player.HardCurrency, "nothing is granted");

            StandInStore.NextPurchasePays = true;
            game.Click("usd4(Clone)");
            // 550 is the same amount the bundle's _hard text showed above.
            Assert.IsTrue(game.WaitFor(() => Player.HardCurrency == hard + 550), "the verified bundle is granted");
        }

        [Test]
        public void J15_Sale_FromTheServersSales_ShowsInTheShop_AndLeavesItWhenItsTimeRunsOut()
        {
            using var game = Veteran();
            // With timeOfStart one second in the past and availableTime 5, the sale ends four
            // seconds from now.
            game.Restart(); // the player comes back while the server's sale runs, for 4 seconds from now
            // Only the first sale in the shipped config is edited; all its other fields stay as
            // they are in salesConfig.json.
            var sales = JArray.Parse(File.ReadAllText(Path.Combine(game.Host.Options.ResourcesFolder, "salesConfig.json")));
            sales[0]["timeOfStart"] = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1;
            sales[0]["availableTime"] = 5;
            game.Host.Server.Rules.SalesText = sales.ToString();
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<UI.Popup.SalePopup>() != null && game.Tree("SalePopup(Clone)").Contains("\"-50%\"")), "the sale's popup in the menu");
            Open<UI.Popup.ShopPopup>(game, "SalePopup(Clone)/OpenShop");
            // In a character class $ is a literal, so [^$]* spans any text, line breaks included,
            // up to a '$'. The time pattern 00:00:0[1-4] accepts one to four seconds left inside
            // the four-second window.
            StringAssert.IsMatch("usd10\\(Clone\\)[^$]*_hard \"1800\"[^$]*_saleTimeLeft \"00:00:0[1-4]\"", game.Tree("ShopPopup(Clone)"), "the sale's bundle: more hard for the price, and the time left");
            // The sale panel shows its _noneRoot child once the sale's time has run out.
            Assert.IsTrue(game.WaitFor(() => game.Tree("_salePanel").Contains("_noneRoot")), "the sale leaves the shop on time");
            // The same usd10 bundle is back to 1200 hard, down from the sale's 1800.
            StringAssert.IsMatch("usd10\\(Clone\\)[^$]*_hard \"1200\"", game.Tree("ShopPopup(Clone)"), "the bundle's own hard again");
        }

        [Test]
        public void J15_RejectedVerification_QueuesThePurchase_TheReloadVerifiesItAgain()
        {
            using var game = Veteran();
            Open<UI.Popup.ShopPopup>(game, "_shopButton");
            var hard = Player.HardCurrency;
            // The Biller is looked up before the purchase so that its queue can still be checked
            // after the sync error.
            var biller = Object.FindObjectOfType<Biller>();
            StandInStore.NextPurchasePays = true;
            // Only the next verification is rejected; Defaults puts the count back to 0.
            GameServer.GameServer.RejectedVerifications = 1; // the server and the client disagree once
            game.Click("usd4(Clone)");
            Assert.IsTrue(game.WaitFor(() => game.Tree().Contains("Sync error")), "the sync error");
            Assert.AreEqual(hard, Player.HardCurrency, "nothing is granted yet");
            Assert.IsTrue(biller.HasEnqueuedProducts, "the purchase waits in the queue");
            // Dismissing the error leads to the login and the reloaded menu, where the queued
            // purchase is verified again, granted, and removed from the queue.
            game.Click("ErrorPopup(Clone)/_button");
            Assert.IsTrue(game.WaitFor(() => Player.HardCurrency == hard + 550), "the menu loads again after the login, and the purchase is verified");
            Assert.IsFalse(biller.HasEnqueuedProducts);
        }

        [Test]
        public void J16_Exchange_HardForSoft_NotEnoughHard_TheLimitsStartAfreshAtTheServersReset()
        {
            // Set before the session starts, so the server uses a three-second day from the first
            // reset time it sends.
            GameServer.Rules.DaySeconds = 3; // the server stand-in's day, shortened
            using var game = Veteran();
            game.Click("_shopButton");
            game.Host.Step(3);
            game.Click("OpenExchangeButton(Clone)");
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectsOfType<ExchangeButton>().Length == 3), "the three packs show");
            // The client asks again at each reset. Waiting for one reset here means the purchases
            // below are made early in a fresh day.
            var next = Player.ExchangeData.NextResetTime;
            Assert.IsTrue(game.WaitFor(() => Player.ExchangeData.NextResetTime > next), "at the reset time the client asks again");
            int soft = Player.SoftCurrency, hard = Player.HardCurrency;

            // The pack is clicked directly on its game object, found by its reward text, rather
            // than by a name in the tree.
            TextConsole.Click(Pack("6000"));
            Assert.IsTrue(game.WaitFor(() => Player.SoftCurrency == soft + 6000 && Limit("6000") == "Bought 1 of 5"), "6000 soft bought, one of five");
            // The 6000 soft pack costs 50 hard.
            Assert.AreEqual(hard - 50, Player.HardCurrency, "for 50 hard");

            TextConsole.Click(Pack("1000"));
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<UI.Popup.NotEnoughHardPopup>() != null), "10 hard is more than the player has");
            // When the not-enough-hard popup shows, no soft is added.
            Assert.AreEqual(soft + 6000, Player.SoftCurrency);

            next = Player.ExchangeData.NextResetTime;
            // At the following reset the same pack's limit text goes back to Bought 0 of 5.
            Assert.IsTrue(game.WaitFor(() => Player.ExchangeData.NextResetTime > next && Limit("6000") == "Bought 0 of 5"), "the next day: none bought");
        }

        /// <summary>
        /// Reads the _limitText Text of the pack's ExchangeButton through Placeholders.Get, for
        /// example "Bought 1 of 5".
        /// </summary>
        private static string Limit(string reward) => Placeholders.Get<UnityEngine.UI.Text>(Pack(reward).GetComponent<ExchangeButton>(), "_limitText").text;

        /// <summary>
        /// Returns the first ExchangeButton that has any child Text exactly equal to the reward,
        /// for example "6000". First throws if none matches, so this is only called after the three
        /// packs have shown.
        /// </summary>
        private static GameObject Pack(string reward) => Object.FindObjectsOfType<ExchangeButton>()
            .First(b => b.GetComponentsInChildren<UnityEngine.UI.Text>().Any(t => t.text == reward)).gameObject;

        [Test]
        public void J17_SpecialOffer_FromItsLink_UnpaidFails_PaidGrantsTheReward_ThenItsChestOpens()
        {
            using var game = FromOfferLink();
            // A timer text starting with 47:59: means less than one minute of the 48 hours has
            // passed.
            Assert.IsTrue(game.WaitFor(() => game.Tree("SpecialOfferButton").Contains("_timeLeft \"47:59:")), "for its 48 hours");
            Open<UI.Popup.SpecialOfferPopup>(game, "SpecialOfferButton");
            StringAssert.Contains("_saleValue \"-70%\"", game.Tree("SpecialOfferPopup(Clone)"));
            StringAssert.Contains("_modSlots \"2\"", game.Tree("SpecialOfferPopup(Clone)"), "the Hawk's two mod cells");
            int soft = Player.SoftCurrency, hard = Player.HardCurrency;

            // The store answers unpaid here because NextPurchasePays still has its default.
            game.Click("SpecialOfferPopup(Clone)/Yes");
            Assert.IsTrue(game.WaitFor(() => game.Tree().Contains("Purchase failed")), "the store answers unpaid");
            // After the failure the menu scene loads again; the offer button is reopened from
            // there.
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.AreEqual(hard, Player.HardCurrency, "nothing is granted");

            StandInStore.NextPurchasePays = true;
            Open<UI.Popup.SpecialOfferPopup>(game, "SpecialOfferButton");
            game.Click("SpecialOfferPopup(Clone)/Yes");
            // The offer grants 300 hard and 10000 soft.
            Assert.IsTrue(game.WaitFor(() => Player.HardCurrency == hard + 300 && Player.SoftCurrency == soft + 10000), "the offer's reward");
            Assert.IsTrue(Shown(game, "SpecialOfferChestButton [button]"), "its chest can be opened");
            StringAssert.DoesNotContain("SpecialOfferButton", game.Tree("PlayerMenu"), "an obtained offer is not offered again");

            game.Click("SpecialOfferChestButton");
            // The chest adds 10 hard and 1000 soft more, giving totals of 310 and 11000 over the
            // starting amounts.
            Assert.IsTrue(game.WaitFor(() => Player.HardCurrency == hard + 310 && Player.SoftCurrency == soft + 11000), "the chest pays");
            Assert.IsTrue(Shown(game, "SpecialOfferChestButton [button, off]"), "then waits for its restoration");
        }

        [Test]
        public void J17_SpecialOffer_WhenItsTimeRunsOut_LeavesThePopupAndTheMenu()
        {
            // The server's own config gives the offer 3 seconds instead of 48 hours.
            using var game = FromOfferLink(g => g.Host.Server.Rules.C.SpecialOffersSettings.Offers[0].Conditions.AvailableTime = 3);
            // Closes whatever popups are open after the reload, so the offer button can be
            // clicked.
            BattleTests.ClosePopups(game);
            Open<UI.Popup.SpecialOfferPopup>(game, "SpecialOfferButton");
            // With the server's three-second AvailableTime, the popup closes itself while it is
            // open.
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<UI.Popup.SpecialOfferPopup>() == null), "the popup closes when the time is up");
            // The second argument gives a shorter wait of 3. IsFalse means the popup stayed closed
            // for the whole of it.
            Assert.IsFalse(game.WaitFor(() => Object.FindObjectOfType<UI.Popup.SpecialOfferPopup>() != null, 3), "and does not open again");
            StringAssert.DoesNotContain("SpecialOfferButton", game.Tree("PlayerMenu"), "the offer leaves the menu");
        }

        [Test]
        public void J18_FreeBundle_PaysOnce_ThenWaitsForItsCooldown()
        {
            using var game = Veteran();
            game.Click("_shopButton");
            game.Host.Step(3);
            int soft = Player.SoftCurrency, hard = Player.HardCurrency;
            var settings = CustomScriptableObject<Settings>.Instance;

            // The expected amounts come from the Settings asset rather than from fixed numbers.
            game.Click("FreeBundleButton");
            Assert.IsTrue(game.WaitFor(() => Player.SoftCurrency == soft + settings.FreeBundleSoftReward), "the free bundle pays");
            Assert.AreEqual(hard + settings.FreeBundleHardReward, Player.HardCurrency);
            // After three more steps the button shows as off for its cooldown.
            game.Host.Step(3);
            StringAssert.Contains("FreeBundleButton [button, off]", game.Tree("ShopPopup(Clone)"), "locked during the cooldown");
        }

        [Test]
        public void J18_FreeOffer_TakenOnce_ItsChestPaysDaily()
        {
            using var game = Veteran();
            Assert.IsTrue(Shown(game, "FreeOfferButton [button]"), "the welcome offer from level 2");
            Open<UI.Popup.FreeOfferPopup>(game, "FreeOfferButton");
            StringAssert.Contains("_nameText \"Shield Generator\"", game.Tree("FreeOfferPopup(Clone)"));
            int soft = Player.SoftCurrency, hard = Player.HardCurrency;

            game.Click("FreeOfferPopup(Clone)/Yes");
            Assert.IsTrue(Shown(game, "FreeOfferChestButton [button]"), "taken: its chest can be opened");
            StringAssert.DoesNotContain("FreeOfferButton", game.Tree("PlayerMenu"), "a taken offer is not offered again");

            game.Click("FreeOfferChestButton");
            // The free offer's chest pays 500 soft and 5 hard.
            Assert.IsTrue(game.WaitFor(() => Player.SoftCurrency == soft + 500 && Player.HardCurrency == hard + 5), "the chest pays");
            // StartsWith checks the chest button's own state rather than a child's. A timer text
            // of 23:59: means the new day has just begun.
            Assert.IsTrue(game.WaitFor(() => game.Tree("FreeOfferChestButton").StartsWith("FreeOfferChestButton [button, off]")
                                             && game.Tree("FreeOfferChestButton").Contains("_timeLeft \"23:59:")), "then waits a day");
        }

        [Test]
        public void J18_J23_ChestRerollsAndRepairsForFree_InterstitialEveryThirdWinUntilThePlayerPays()
        {
            // Starts a level-5 player through BattleTests.Start rather than Veteran.
            using var game = BattleTests.Start(5); // a level-5 Dart (past the level-4 game-mode tutorial): interstitials from level 4, every 3rd win
            var ads = 0;
            // Counts each log message that starts with the ad video prefix as one interstitial
            // shown.
            Application.logMessageReceived += (text, _, _) => ads += text.StartsWith("[Ads stand-in] showing video ") ? 1 : 0;
            Open<UI.Popup.FreeOfferPopup>(game, "FreeOfferButton");
            game.Click("FreeOfferPopup(Clone)/Yes");
            Assert.IsTrue(Shown(game, "FreeOfferChestButton [button]"));
            Open<UI.Popup.Chest2OpenedPopup>(game, "FreeOfferChestButton");
            // The chest gives one free repair and one free reroll.
            StringAssert.IsMatch("_repairsCount \"1\"[^$]*_rerollsCount \"1\"", game.Tree("Chest2OpenedPopup(Clone)"), "one free repair and reroll");
            Back(game);
            // wins counts wins before the player pays; paidWins counts wins after.
            int hard = Player.HardCurrency, wins = 0, paidWins = 0;
            // Keeps fighting until three wins as a paying player and until the chest's free repair
            // has been used. The free reroll is used in the first battle.
            for (var battle = 0; paidWins < 3 || Player.FreeOffersData.Chests.Single().FreeRepairsCountLeft > 0; battle++)
            {
                // Whenever a repair is due, the chest's free repair is taken; it brings durability
                // back to 10 and uses up the one repair.
                if (Yard.IsRepairRequired())
                {
                    Assert.IsTrue(game.WaitFor(() => game.Tree("RepairTimer").Contains("FreeRepairButton [button]")), "the chest's repair");
                    game.Click("FreeRepairButton");
                    Assert.IsTrue(game.WaitFor(() => Yard.GetDurability(0) == 10 && !Yard.IsRepairRequired()), "repaired for free");
                    Assert.AreEqual(0, Player.FreeOffersData.Chests.Single().FreeRepairsCountLeft);
                    Back(game); // the repair popup
                }
                // Durability before the battle tells the result: a drop of exactly one counts as a
                // win, any larger drop as a loss.
                var durability = Yard.GetDurability(0);
                game.Click("BattleButton");
                game.Host.Step(5);
                game.Click("ArenaBattle"); // the battle selection page
                Assert.IsTrue(game.WaitForScene(SceneName.RerollScene));
                // Only the first battle uses the free reroll, which leaves hard unchanged and sets
                // FreeOpponentsAvoidLeft to 0.
                if (battle == 0)
                {
                    Assert.IsTrue(game.WaitFor(() => game.Tree("RerollUI").Contains("FreeReroll [button]")), "the chest's reroll");
                    game.Click("FreeReroll");
                    Assert.IsTrue(game.WaitFor(() => Player.FreeOffersData.Chests.Single().FreeOpponentsAvoidLeft == 0), "rerolled for free");
                    Assert.AreEqual(hard, Player.HardCurrency);
                    game.Host.Step(5);
                }
                game.Click("Fight");
                BattleTests.FightToResult(game);
                game.Click("OkButton");
                Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
                Assert.IsTrue(game.WaitFor(() => Yard.GetDurability(0) < durability));
                var won = Yard.GetDurability(0) == durability - 1;
                wins += won && !Player.IsPremium ? 1 : 0;
                paidWins += won && Player.IsPremium ? 1 : 0;
                // Integer division gives the expected count: 0 ads for wins 0 to 2 and 1 ad at 3.
                // After the purchase, wins stays at 3, so ads must stay at 1 through every paid
                // win.
                Assert.AreEqual(wins / 3, ads, "an interstitial after every third win while the player has not paid, none after");
                // After the third unpaid win, a paid shop purchase makes the player premium. From
                // then on this condition is false, so the purchase happens once.
                if (wins == 3 && !Player.IsPremium)
                {
                    StandInStore.NextPurchasePays = true;
                    game.Click("_shopButton");
                    game.Host.Step(3);
                    game.Click("usd4(Clone)");
                    Assert.IsTrue(game.WaitFor(() => Player.IsPremium), "a paying player");
                    game.Host.Step(10);
                    Back(game);
                }
            }
        }

        /// <summary>The back button, until no popup is open.</summary>
        private static void Back(GameSession game)
        {
            // Presses Escape at most five times and stops as soon as PopupManager reports no popup
            // open. The cap ends the loop if a popup does not close.
            for (var i = 0; i < 5 && UI.Popup.PopupManager.Instance.IsAnyPopupOpened(); i++)
            {
                // The key is held for one step so the press is seen, then released, then five
                // steps let the popup close.
                Input.PressKey(KeyCode.Escape);
                game.Host.Step();
                Input.ReleaseKey(KeyCode.Escape);
                game.Host.Step(5);
            }
        }

        [Test]
        public void J19_BoughtShipAboveThePlayersLevel_WaitsAsReferred_ThenTakeReferredShipPutsItInTheSlot()
        {
            using var game = Veteran();
            Assert.IsTrue(Shown(game, "TryShipButton [button]"));
            Open<UI.Popup.TryShipPopup>(game, "TryShipButton");
            StandInStore.NextPurchasePays = true;
            game.Click("_buyButton");
            // The Valkyrie needs level 5, so the bought ship goes to the referred list and slot 0
            // stays empty.
            Assert.IsTrue(game.WaitFor(() => Player.ReferredShips.Ships.Count == 1), "the Valkyrie needs level 5: it waits");
            Assert.IsNull(Yard.GetSlotData(0));

            // Applies the Level cheat with 2; the assertion that follows expects the ship to
            // become takeable afterwards.
            game.Cheat(CheatType.Level, 2);
            Assert.IsTrue(Shown(game, "ReferredShipTakeButton [button]"), "at level 5 it can be taken");
            Open<UI.Popup.ReferredShipPopup>(game, "ReferredShipTakeButton");
            game.Click("ReferredShipPopup(Clone)/Yes");
            // The null-conditional operators keep the wait from throwing while no Shipyard is
            // found.
            Assert.IsTrue(game.WaitFor(() => Yard?.GetSlotData(0)?.Blueprint == "Valkyrie" && UI.Doors.Instance.IsOpen), "the ship is in the slot");
            Assert.AreEqual(0, Player.ReferredShips.Ships.Count);
        }

        [Test]
        public void J20_DailyTasks_TheFreeBundleCompletesTask7_ItsClaimPays_AfterTheResetTimeTheDayStartsAfresh()
        {
            // Set before the session starts, so the daily quests reset every eight seconds.
            GameServer.Rules.DaySeconds = 8; // the server stand-in's day, shortened
            using var game = Veteran();
            var daily = Zenject.ProjectContext.Instance.Container.Resolve<DailyQuests.DailyQuestService>();
            var next = daily.NextResetTime;
            // Waiting for one reset first gives the steps below a whole fresh day.
            Assert.IsTrue(game.WaitFor(() => daily.NextResetTime > next), "at the reset time the client asks again");
            game.Click("_shopButton");
            game.Host.Step(3);
            var soft = Player.SoftCurrency;
            game.Click("FreeBundleButton");
            Assert.IsTrue(game.WaitFor(() => Player.SoftCurrency > soft), "the free bundle");
            Open<UI.Popup.DailyActivitiesPopup>(game, "DailyQuestButton");
            var task = game.Tree("DailyTask7");
            // Taking the free bundle completes task 7, so its claim button is enabled and its
            // counter reads 1/1.
            StringAssert.Contains("_buttonClaim [button]", task, "a free purchase completes task 7");
            StringAssert.Contains("_counter \"1/1\"", task);
            soft = Player.SoftCurrency;

            game.Click("DailyTask7/_buttonClaim");
            // Task 7 pays 1400 soft at this player's level.
            Assert.IsTrue(game.WaitFor(() => Player.SoftCurrency == soft + 1400), "task 7 pays 1400 soft below level 5");
            StringAssert.Contains("_completed", game.Tree("DailyTask7"));

            next = daily.NextResetTime;
            // The reset clears the claimed list; two steps later the task's counter reads 0/1
            // again.
            Assert.IsTrue(game.WaitFor(() => daily.NextResetTime > next && Player.DailyQuestClaimed.Count == 0), "the next day: nothing claimed");
            game.Host.Step(2);
            StringAssert.Contains("_counter \"0/1\"", game.Tree("DailyTask7"), "task 7 starts again");
        }

        [Test]
        public void J21_GalaxyScan_UsesEnergy_GrantsTheCoordinatesResources_RestoreEnergyPays_EnergyComesBackOverTime()
        {
            using var game = Veteran();
            var galaxy = Zenject.ProjectContext.Instance.Container.Resolve<GalaxyExploration.GalaxyExplorationService>();
            // The client's settings for the common coordinates supply the scan's energy cost and
            // the argument to ScanCoordinates.
            var settings = CustomScriptableObject<Settings>.Instance.GalaxyExploration.GetCoordinatesSettings("coords_common");
            ServerManager.Instance.CheatAddGalacticCoordinates("coords_common");
            Assert.IsTrue(game.WaitFor(() => Player.GalaxyExplorationData.Coordinates.Count == 1));
            int soft = Player.SoftCurrency, energy = Player.GalaxyExplorationData.ScannerEnergy;

            galaxy.ScanCoordinates(Player.GalaxyExplorationData.Coordinates[0].Id, settings);
            Assert.IsTrue(game.WaitFor(() => Player.GalaxyExplorationData.Coordinates.Count == 0), "the scanned coordinates are used up");
            // The scan takes exactly ScanningCost energy from the scanner.
            Assert.AreEqual(energy - settings.ScanningCost, Player.GalaxyExplorationData.ScannerEnergy, "the scan costs energy");
            // GreaterOrEqual allows loot beyond the guaranteed 500 soft.
            Assert.GreaterOrEqual(Player.SoftCurrency, soft + 500, "the guaranteed soft of the coordinates");

            var hard = Player.HardCurrency;
            Open<UI.Popup.GalaxyCoordinatesPopup>(game, "GalaxyScannerButton");
            Open<UI.Popup.RefillEnergyPopup>(game, "_rechargeButton");
            game.Click("RefillEnergyPopup(Clone)/Yes");
            Assert.IsTrue(game.WaitFor(() => Player.GalaxyExplorationData.ScannerEnergy == energy), "the scanner is full again");
            // A refill costs 10 hard per energy unit, so refilling ScanningCost units costs
            // ScanningCost * 10; for a cost of 1 that is 10 hard.
            Assert.AreEqual(hard - settings.ScanningCost * 10, Player.HardCurrency, "for 10 hard an energy unit");

            // Energy units now come back after the server's shortened unit time of 2.
            game.Host.Server.Rules.C.GalaxyExploration.EnergyUnitRestoreTime = 2; // the server's unit time, shortened
            ServerManager.Instance.CheatAddGalacticCoordinates("coords_common");
            Assert.IsTrue(game.WaitFor(() => Player.GalaxyExplorationData.Coordinates.Count == 1));
            galaxy.ScanCoordinates(Player.GalaxyExplorationData.Coordinates[0].Id, settings);
            // The popup first shows one unit used, then the full amount once the unit is restored.
            Assert.IsTrue(game.WaitFor(() => game.Tree("GalaxyCoordinatesPopup(Clone)").Contains($"_currentAmount \"{energy - 1}/{energy}\"")), "the popup shows the scan's cost");
            Assert.IsTrue(game.WaitFor(() => game.Tree("GalaxyCoordinatesPopup(Clone)").Contains($"_currentAmount \"{energy}/{energy}\"")), "the unit comes back at the server's time");
        }

        [Test]
        public void J21_AScanThatFindsAShipScheme_FliesTheShip_ThenItsPreviewAndThePopupClose()
        {
            using var game = Veteran();
            // Edits the server's own coordinate settings, so the scan result comes from this list.
            var coordinates = game.Host.Server.Rules.C.GalaxyExploration.GetCoordinatesSettings("coords_common");
            coordinates.LootTableId = null; // the coordinates' own list: one Hawk scheme
            // The only expected resource is one Hawk ship scheme, with a count range of exactly 1
            // to 1.
            coordinates.ExpectedGameResources = new System.Collections.Generic.List<GalaxyExploration.ExpectedGameResourceSettings>
            {
                new GalaxyExploration.ExpectedGameResourceSettings { Resources = { new GameResources.GameResourceRange { GameResourceType = GameResources.GameResourceType.ShipScheme, ItemId = "Hawk", Range = new GameResources.CountRange(1, 1) } } }
            };
            var scannerTutorialDone = false;
            // The wait below needs both the tutorial's completion callback and the new
            // coordinates.
            ServerManager.Instance.Send(new CompleteTutorialRequest("GalaxyExplorationTutorial", () => scannerTutorialDone = true));
            ServerManager.Instance.CheatAddGalacticCoordinates("coords_common");
            Assert.IsTrue(game.WaitFor(() => scannerTutorialDone && Player.GalaxyExplorationData.Coordinates.Count == 1));
            Open<UI.Popup.GalaxyCoordinatesPopup>(game, "GalaxyScannerButton");
            // Selects the first coordinates panel before the scan button is used.
            game.Click("GalaxyCoordinatesPanel1");
            Open<UI.Popup.ScanCoordinatesPopup>(game, "_scanButton");

            // The longer wait of 30 covers the ship's flight.
            Assert.IsTrue(game.WaitFor(() => game.Tree("ScanCoordinatesPopup(Clone)").Contains("Hawk</color>\""), 30), "the Hawk's flight starts");
            Assert.IsTrue(game.WaitFor(() => game.Tree("ScanCoordinatesPopup(Clone)").Contains("_shipPreviewCloseButton [enhancedbutton]")), "and ends with its close button");
            // While the ship preview shows, the popup's own close button is absent.
            StringAssert.DoesNotContain("_closeButton", game.Tree("ScanCoordinatesPopup(Clone)"), "the reveal waits for the preview");
            game.Click("_shipPreviewCloseButton");
            Assert.IsTrue(game.WaitFor(() => game.Tree("ScanCoordinatesPopup(Clone)").Contains("_closeButton [button]"), 30), "then the reveal ends");
            game.Click("ScanCoordinatesPopup(Clone)/_closeButton");
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<UI.Popup.ScanCoordinatesPopup>() == null));
        }

        [Test]
        public void J22_ShipTrial_BuyUnpaidFails_TryPutsItInTheSlotWithItsDurability_CancelEndsIt()
        {
            using var game = Veteran();
            Assert.IsTrue(Shown(game, "TryShipButton [button]"), "the trial is offered");
            Open<UI.Popup.TryShipPopup>(game, "TryShipButton");
            StringAssert.Contains("Try this ship for 3 battles for free!", game.Tree("TryShipPopup(Clone)"));
            StringAssert.Contains("_price \"4.99 USD\"", game.Tree("TryShipPopup(Clone)"));

            game.Click("_buyButton");
            Assert.IsTrue(game.WaitFor(() => game.Tree().Contains("Purchase failed")), "the store answers unpaid");
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.IsNull(Yard.GetSlotData(0), "nothing is granted");

            Assert.IsTrue(Shown(game, "TryShipButton [button]"));
            Open<UI.Popup.TryShipPopup>(game, "TryShipButton");
            game.Click("_tryButton");
            Assert.IsTrue(game.WaitFor(() => Yard?.GetSlotData(0)?.IsTrial == true && UI.Doors.Instance.IsOpen), "the trial ship is in the slot");
            // The trial ship's durability is 3, the same as the three trial battles the popup
            // offers.
            Assert.AreEqual(3, Yard.GetDurability(0), "with the trial's durability");
            Assert.IsTrue(game.WaitFor(() => game.Tree("ShipyardUI").Contains("CancelTrialButton [button]")));

            game.Click("CancelTrialButton");
            // The cancel asks for confirmation, and Yes ends the trial.
            game.Click("Yes");
            Assert.IsTrue(game.WaitFor(() => Yard?.GetSlotData(0) == null && UI.Doors.Instance.IsOpen), "the trial ends and the slot is empty");
            StringAssert.DoesNotContain("TryShipButton", game.Tree("PlayerMenu"), "a cancelled trial is not offered again");
        }

        /// <summary>
        /// Looked up fresh on each access; it is null while no Shipyard exists.
        /// </summary>
        private static Shipyard Yard => Object.FindObjectOfType<Shipyard>();

        [Test]
        public void J23_RewardedVideo_PaysThroughGrantAdReward_UntilTheLimit_ThenWaits()
        {
            using var game = Veteran();
            // The Level cheat with -2 takes the player below the level at which the video button
            // shows; the cheat with 2 brings the player back.
            game.Cheat(CheatType.Level, -2);
            Assert.IsTrue(game.WaitFor(() => !game.Tree().Contains("RewardVideoButton")), "no videos below level 2");
            game.Cheat(CheatType.Level, 2);
            var hard = Player.HardCurrency;
            // Each video pays 5 hard, so after video i the total is hard + 5 * i, for example hard
            // + 15 after the third.
            for (var i = 1; i <= 3; i++)
            {
                Assert.IsTrue(game.WaitFor(() => game.Tree("RewardVideoButton").StartsWith("RewardVideoButton [button]")));
                game.Click("RewardVideoButton");
                Assert.IsTrue(game.WaitFor(() => Player.HardCurrency == hard + 5 * i), "video " + i + " pays 5 hard below level 10");
            }
            Assert.IsTrue(game.WaitFor(() => game.Tree("RewardVideoButton").StartsWith("RewardVideoButton [button, off]")), "three videos, then the cooldown");
            // The pattern accepts 00:30:0x or 00:29:xx, which means the 30-minute cooldown has
            // just started.
            StringAssert.IsMatch("_timer \"00:(30:0.|29:..)\"", game.Tree("RewardVideoButton"), "30 minutes to wait");
            Assert.IsFalse(Zenject.ProjectContext.Instance.Container.Resolve<Advertisement.AdService>().IsRewardVideoAllowed);
        }

        [Test]
        public void J21_PendingCoordinates_RemoveOne_BuyASlotToKeepTheNext_ScanOneNow()
        {
            using var game = Veteran();
            // Adds the coordinates one at a time and waits for each, so the count reaches 3 in
            // order.
            for (var i = 1; i <= 3; i++)
            {
                ServerManager.Instance.CheatAddGalacticCoordinates("coords_common");
                Assert.IsTrue(game.WaitFor(() => Player.GalaxyExplorationData.Coordinates.Count == i));
            }
            // Two slots are free; the third set of coordinates goes to pending and opens its
            // popup.
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<UI.Popup.PendingCoordinatesPopup>() != null), "the third is pending beyond the two free slots");
            game.Host.Step(2);
            game.Click("_deleteCoordinatesButton");
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<UI.Popup.ConfirmationPopup>() != null), "asks first");
            game.Click("ConfirmationPopup(Clone)/_yesButton");
            Assert.IsTrue(game.WaitFor(() => !Player.GalaxyExplorationData.PendingCoordinates.Any()), "removed");
            // Deleting removes only the pending entry; the two normal ones stay.
            Assert.AreEqual(2, Player.GalaxyExplorationData.NormalCoordinates.Count);

            ServerManager.Instance.CheatAddGalacticCoordinates("coords_common");
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<UI.Popup.PendingCoordinatesPopup>() != null), "the next one is pending");
            game.Host.Step(2);
            int soft = Player.SoftCurrency, hard = Player.HardCurrency;
            Open<UI.Popup.BuySlotAndKeepCoordinatesPopup>(game, "_buySlotButton");
            game.Click("BuySlotAndKeepCoordinatesPopup(Clone)/Yes");
            Assert.IsTrue(game.WaitFor(() => Player.GalaxyExplorationData.NormalCoordinates.Count == 3 && Player.GalaxyExplorationData.PurchasedSlotsCount == 1), "a bought slot keeps it");
            // Either currency going down counts as the slot being paid for.
            Assert.IsTrue(Player.SoftCurrency < soft || Player.HardCurrency < hard, "the slot is paid for");

            ServerManager.Instance.CheatAddGalacticCoordinates("coords_common");
            // With three slots held, the next set of coordinates is pending again.
            Assert.IsTrue(game.WaitFor(() => Object.FindObjectOfType<UI.Popup.PendingCoordinatesPopup>() != null), "pending again, the three slots held");
            game.Host.Step(2);
            game.Click("_scanNowButton");
            // Scanning now uses up the pending entry without taking a slot, so three normal
            // coordinates remain.
            Assert.IsTrue(game.WaitFor(() => !Player.GalaxyExplorationData.PendingCoordinates.Any() && Player.GalaxyExplorationData.NormalCoordinates.Count == 3), "scanned now");
        }
    }
}
