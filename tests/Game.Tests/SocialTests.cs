/*
 * Drives the running game in NUnit tests through options, social login, friends, the leaderboard,
 * league lookup, the games service, notifications, event tracking, the rate prompt and
 * localization. The tests change shared static state: the Facebook and VK logins, the friend id
 * list, recorded dialogs and API calls, and scheduled notifications. The TearDown puts it back
 * after each test, so one test's logins and recordings do not reach the next. OtherPlayer makes
 * extra accounts by calling the in-process server's handlers directly. Escape presses the key
 * through the host, stepping frames so the input is read. Several tests restart the game to check
 * what comes back with the next login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.calroRix.VkUnityPlugin;
using Data;
using Facebook.Unity;
using Leagues;
using NUnit.Framework;
using Server.Request;
using SimpleAndroidNotifications;
using UI.Popup;
using UnityEngine;
using Utils.Localization;
using Utils.PushNotification;
using Zenject;

namespace Game.Tests
{
    /// <summary>J3, J24–J30: language, social, leaderboard, games service, notifications, tracking, options, rate.</summary>
    public class SocialTests
    {
        /// <summary>
        /// Runs after every test, pass or fail, clearing the logins, dialogs, calls, friend ids and
        /// notifications listed above.
        /// </summary>
        [TearDown]
        public void ResetStandIns()
        {
            FB.LogOut();
            StandIns.StandInIds.FriendIds = StandIns.StandInIds.DefaultFriendIds;
            FB.StandInDialogs.Clear();
            VKToken.ResetToken();
            VkApi.StandInCalls.Clear();
            NotificationManager.CancelAll();
        }

        private static GameSession Veteran() => GameSession.StartVeteran(5000, 50);

        /// <summary>Another account of the server, signed in with the network (Facebook, Vkontakte) as that user (its link) at that rating.</summary>
        private static void OtherPlayer(GameSession game, string device, string socialUser, int rating, string network = "Facebook")
        {
            // An account with only a device id is a guest. With a social user, the network name
            // and a token built from "token." plus the user are added.
            var form = new Dictionary<string, string> { ["deviceId"] = device };
            if (socialUser != null)
            {
                form["socialType"] = network;
                form["socialToken"] = "token." + socialUser;
            }
            // The session id from the authentication reply's JSON authorizes the rating cheat that
            // follows. That cheat puts the account on the leaderboard at the given rating.
            var session = Newtonsoft.Json.Linq.JObject.Parse(game.Host.Server.Handle("AuthenticationServer", form))["sessionID"].ToString();
            game.Host.Server.Handle("Cheat", new Dictionary<string, string> { ["sessionID"] = session, ["type"] = ((int)CheatType.Rating).ToString(), ["value"] = rating.ToString() });
        }

        /// <summary>
        /// Services are resolved from the project-wide container, so the tests see the same
        /// instances the game uses.
        /// </summary>
        private static T Resolve<T>() => ProjectContext.Instance.Container.Resolve<T>();

        private static bool PopupOpen<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>() != null;

        /// <summary>
        /// The rate prompt appears for a level-3 veteran (see J30) and would cover the buttons the
        /// test clicks. "Later" is clicked only when the prompt is open.
        /// </summary>
        private static void DismissRatePrompt(GameSession game)
        {
            if (PopupOpen<RateGamePopup>())
            {
                game.Click("Later");
            }
        }

        /// <summary>Options → connect → the network's button → yes, as the player taps them.</summary>
        internal static void ConnectInOptions(GameSession game, string networkButton)
        {
            game.Click("m_optionsButton");
            game.Click("SocialConnect");
            game.Click(networkButton);
            game.Click("Yes");
        }

        [Test]
        public void J24_FacebookLogin_LinksTheAccount_ShowsFriends_AndPaysTheFriendsReward()
        {
            using var game = Veteran();
            DismissRatePrompt(game);
            OtherPlayer(game, "friend-device", "555", 700);
            // The friend list is set to the other account's social id, so GetFriendData returns
            // that account.
            StandIns.StandInIds.FriendIds = new List<string> { "555" }; // the setting GAME_SOCIAL_FRIEND_IDS
            var playerId = PlayerData.Instance.PlayerId;

            ConnectInOptions(game, "FacebookButton");
            Assert.IsTrue(game.WaitFor(() => Resolve<Friends.FriendService>().Friends.Count == 1), "the friends come from GetFriendData");
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.AreEqual(Server.LoginType.Facebook, ServerManager.Instance.GetLoginType());
            // The player id is unchanged: the guest account was linked to Facebook, not replaced.
            Assert.AreEqual(playerId, PlayerData.Instance.PlayerId, "the guest account got the link");

            game.Click("m_socialButton");
            game.Click("FriendsButton");
            StringAssert.Contains("_ratingText \"700\"", game.Tree("Social"), "the friend's row");
            var hard = PlayerData.Instance.HardCurrency;
            game.Click("ClaimFriendsReward");
            Assert.IsTrue(game.WaitFor(() => PlayerData.Instance.HardCurrency > hard));
            // The reward counts the player as well as the one friend: hard + 2 ×
            // ClaimHardPerFriend.
            Assert.AreEqual(hard + 2 * Settings.Instance.ClaimHardPerFriend, PlayerData.Instance.HardCurrency, "the player and one friend");
            Assert.IsTrue(game.WaitFor(() => game.Tree("Social").Contains("ClaimFriendsReward [button, off]")), "the reward's cooldown starts");
            StringAssert.Contains("_claimLockedState", game.Tree("Social"), "the locked state with its countdown");

            game.Click("InviteFriends");
            // Single also fails if more than one dialog was opened.
            Assert.AreEqual("AppRequest \"Join me!\" \"Build ships and fight with me.\" filters app_non_users", FB.StandInDialogs.Single(), "Facebook's invite dialog");
            PopupManager.Instance.ShowLeagueUpPopup(Settings.Instance.LeagueConfig.Leagues[1]); // as a won battle's result shows it
            game.Click("_shareButton");
            // Last takes the share dialog, which follows the invite recorded above.
            Assert.AreEqual("FeedShare \"Silver league\" \"New league! Silver league\" http://game-site.example/ http://game-site.example/leagues/silver.png", FB.StandInDialogs.Last());
            StringAssert.DoesNotContain("_shareButton", game.Tree("LeagueUp(Clone)"), "one share per league");
            game.Click("_closeButton");

            FB.LogOut(); // a new process starts signed out of Facebook
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            // The same id after a signed-out restart shows the login went through the linked
            // social account.
            Assert.AreEqual(playerId, PlayerData.Instance.PlayerId, "a later start logs in with the social account");
            Assert.IsTrue(FB.IsLoggedIn);
        }

        [Test]
        public void J24_VkLogin_LinksTheAccount_FindsFriends_AndInvitesThem()
        {
            using var game = Veteran();
            DismissRatePrompt(game);
            OtherPlayer(game, "friend-device", "777", 900, "Vkontakte");
            StandIns.StandInIds.FriendIds = new List<string> { "777" };
            var playerId = PlayerData.Instance.PlayerId;

            ConnectInOptions(game, "VkButton");
            // The friend account was made with network "Vkontakte", so it is found through the VK
            // link.
            Assert.IsTrue(game.WaitFor(() => Resolve<Friends.FriendService>().Friends.Count == 1), "the VK friend's account, from GetFriendData");
            Assert.AreEqual(Server.LoginType.Vkontakte, ServerManager.Instance.GetLoginType());
            Assert.AreEqual(playerId, PlayerData.Instance.PlayerId, "the guest account got the link");
            StringAssert.Contains("_socialNetworkLabel \"Connected\"", game.Tree("Options"));

            game.Click("m_socialButton");
            game.Click("InviteFriends"); // VK invites from the game's own list
            Assert.IsTrue(game.WaitFor(() => game.Tree("InviteFriendsPopup(Clone)").Contains("_name \"Friend 777\"")));
            game.Host.Step(); // the plate starts (and listens) the frame after it is made
            game.Click("_inviteButton");
            Assert.IsTrue(game.WaitFor(() => game.Tree("InviteFriendsPopup(Clone)").Contains("_inviteButton [button, off]")), "invited once");
            // The invite must be the last VK call, with the friend's id and the invite text in the
            // request.
            StringAssert.StartsWith("apps.sendRequest?type=invite&user_id=777&text=Build%20ships", VkApi.StandInCalls.Last());

            VKToken.ResetToken(); // a new process starts without the token
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.AreEqual(playerId, PlayerData.Instance.PlayerId, "a later start logs in with VK");
            // With the token reset, this only holds if the restart signs in to VK again.
            Assert.IsTrue(VkApi.VkApiInstance.IsUserLoggedIn);
        }

        [Test]
        public void J25_Leaderboard_RanksTheServersPlayers_AndLeaguesFollowTheRating()
        {
            using var game = Veteran();
            DismissRatePrompt(game);
            // No social user, so both are guest accounts whose ratings, 1500 and 2500, rank them.
            OtherPlayer(game, "a", null, 1500);
            OtherPlayer(game, "b", null, 2500);
            game.Click("m_socialButton");
            // The leaderboard loads after the tab opens, so the test waits for the 2500 rating to
            // appear.
            Assert.IsTrue(game.WaitFor(() => game.Tree("Social").Contains("m_ratingText \"2500\"")));
            var tree = game.Tree("Social");
            // Carriage returns are stripped so the check works with either line ending: rank 1
            // must sit directly above rating 2500.
            StringAssert.Contains("m_rankText \"1\"\n        m_ratingText \"2500\"", tree.Replace("\r", ""));
            StringAssert.Contains("Gold league (2001 - ?)", tree);
            StringAssert.Contains("Silver league (1001 - 2000)", tree);

            var leagues = Resolve<LeagueService>();
            var config = Settings.Instance.LeagueConfig.Leagues;
            // One rating point below the second league's minimum still falls in the first league.
            Assert.AreEqual(config[0], leagues.GetLeagueForRating(config[1].MinRating - 1));
            Assert.AreEqual(config[1], leagues.GetLeagueForRating(config[1].MinRating));
            Assert.AreEqual(config.Last(), leagues.GetLeagueForRating(100000));
            Assert.IsTrue(leagues.IsLastLeague(config.Last()));
            // A negative rating, below every league's minimum, still gives index 0.
            Assert.AreEqual(0, leagues.GetLeagueIndexForRating(-5), "below every league is the first");
        }

        [Test]
        public void J26_GamesService_SignsInAtStart_OptionsDisconnectAndConnect_AchievementsAreSaved()
        {
            using var game = Veteran();
            DismissRatePrompt(game);
            Assert.IsTrue(Utils.GamesService.GamesServiceManager.Instance.IsLoggedIn(), "automatic sign-in at start");
            game.Click("m_optionsButton");
            // The label is "Connected" because of the sign-in at start. The first click
            // disconnects, the second connects again.
            StringAssert.Contains("m_gamesServiceLabel \"Connected\"", game.Tree("Options"));
            game.Click("GamesServiceConnect");
            StringAssert.Contains("m_gamesServiceLabel \"Connect\"", game.Tree("Options"));
            game.Click("GamesServiceConnect");
            Assert.IsTrue(game.WaitFor(() => game.Tree("Options").Contains("m_gamesServiceLabel \"Connected\"")));

            Achievements.Instance.Set("social_test", 7);
            // Achievements are written to a file, so the test waits until the file exists and
            // holds the key.
            Assert.IsTrue(game.WaitFor(() => File.Exists(Achievements.AchievementsPath) && File.ReadAllText(Achievements.AchievementsPath).Contains("social_test")), "stats.json");
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            Assert.AreEqual(7, Achievements.Instance.Get("social_test"), "the achievements come back");
        }

        [Test]
        public void J27_Pause_SchedulesNotificationsInTheDayWindow_ResumeClearsThem()
        {
            using var game = Veteran();
            // Pausing is what schedules the reminders, and resuming cancels them.
            EngineLoop.SetPaused(true);
            var scheduled = NotificationManager.Scheduled.ToList();
            Assert.AreEqual(2, scheduled.Count, "the two come-back reminders");
            foreach (var (notification, due) in scheduled)
            {
                // Each due time plus one second must fall between 10:00 and 22:00:02.
                Assert.That(due.AddSeconds(1).TimeOfDay, Is.InRange(TimeSpan.FromHours(10), TimeSpan.FromHours(22).Add(TimeSpan.FromSeconds(2))));
                Assert.AreEqual("Spaceships", notification.Title);
            }
            EngineLoop.SetPaused(false);
            CollectionAssert.IsEmpty(NotificationManager.Scheduled);
        }

        [Test]
        public void J27_MoveToMorningIfNeed_KeepsDaytime_MovesNightToTen()
        {
            var evening = new DateTime(2024, 5, 1, 20, 0, 0);
            // 20:00 plus 3600 s is 21:00, inside the day window, so the delay is unchanged.
            Assert.AreEqual(3600, PushNotificationBase.MoveToMorningIfNeed(3600, evening), "21:00 stays");
            // 20:00 + 3 h is 23:00, outside the window. From 20:00 to 10:00 the next morning is 14
            // h, 50400 s.
            Assert.AreEqual(14 * 3600, PushNotificationBase.MoveToMorningIfNeed(3 * 3600, evening), "23:00 moves to 10:00 next day");
            var night = new DateTime(2024, 5, 1, 2, 0, 0);
            // 02:00 + 1 h is 03:00. From 02:00 to 10:00 the same day is 8 h, 28800 s.
            Assert.AreEqual(8 * 3600, PushNotificationBase.MoveToMorningIfNeed(3600, night), "03:00 moves to 10:00 that day");
        }

        [Test]
        public void J28_Events_GoOnlyToTheTrackersTheirPermissionGrants_UniqueOnce()
        {
            using var game = Veteran();
            DismissRatePrompt(game);
            // Counts are taken before the click, so only the change they show is checked.
            int devToDev = DevToDev.Analytics.LoggedEvents.Count, appsFlyer = AppsFlyerSDK.AppsFlyer.LoggedEvents.Count;
            game.Click("m_socialButton"); // RatingOpen: DevToDev and Firebase only
            Assert.Greater(DevToDev.Analytics.LoggedEvents.Count, devToDev);
            Assert.AreEqual("RatingOpen", DevToDev.Analytics.LoggedEvents.Last());
            Assert.AreEqual(appsFlyer, AppsFlyerSDK.AppsFlyer.LoggedEvents.Count, "AppsFlyer is not granted RatingOpen");

            var permissions = TrackPermissions.Instance;
            Assert.IsTrue(permissions.IsGranted(TrackEventName.TE_ShopOpenButton, TrackerMask.AppsFlyer));
            Assert.IsFalse(permissions.IsGranted(TrackEventName.TE_RatingOpen, TrackerMask.AppsFlyer));
            // TE_TERMINATOR has no permission row, so no tracker is granted it.
            Assert.IsFalse(permissions.IsGranted(TrackEventName.TE_TERMINATOR, TrackerMask.DevToDev), "no row, no tracker");

            var count = DevToDev.Analytics.LoggedEvents.Count(e => e == "SocialEnter");
            TrackerManager.Instance.SendEventUnique(TrackEventName.TE_SocialEnter, "SocialNet", "FB");
            TrackerManager.Instance.SendEventUnique(TrackEventName.TE_SocialEnter, "SocialNet", "FB");
            // The second, identical unique send adds nothing: the count grows by exactly one.
            Assert.AreEqual(count + 1, DevToDev.Analytics.LoggedEvents.Count(e => e == "SocialEnter"), "a unique event once");

            var accruals = DevToDev.Analytics.LoggedEvents.Count(e => e == "currencyAccrual");
            // Arguments 10 and 2 produce two accrual events, one for soft and one for hard.
            AnalyticsManager.Instance.TrackCurrencyAccrual(10, 2);
            Assert.AreEqual(accruals + 2, DevToDev.Analytics.LoggedEvents.Count(e => e == "currencyAccrual"), "soft and hard accrual");
        }

        [Test]
        public void J29_Options_Sound_Credits_Language_BackButtonAndQuit()
        {
            using var game = Veteran();
            // Start-up popups would catch the Escape presses, so they are closed first.
            CloseAllPopups(game);
            game.Click("m_optionsButton");
            // The toggle is clicked twice, so sound ends on again for later tests.
            game.Click("m_soundToggle");
            Assert.IsFalse(Settings.SoundEnabled, "sound off");
            game.Click("m_soundToggle");
            Assert.IsTrue(Settings.SoundEnabled);

            game.Click("Credits");
            Assert.IsTrue(PopupOpen<Credits>());
            StringAssert.Contains("Thank you for playing!", game.Tree("Credits(Clone)"));
            Escape(game);
            // The first Escape closes only the credits popup. The second leaves the options tab
            // for the shipyard.
            Assert.IsFalse(PopupOpen<Credits>(), "back closes the top popup first");
            Escape(game);
            Assert.AreEqual(UI.PlayerMenuTabType.Shipyard, UnityEngine.Object.FindObjectOfType<UI.PlayerMenu>().CurrentTab, "then leaves the tab");

            game.Click("m_optionsButton");
            game.Click("Language");
            // One click on Language switches to RU, shown in the label.
            StringAssert.Contains("m_languagesIdLabel \"RU\"", game.Tree("Options"));
            game.Click("m_socialButton"); // leaving Options after the switch reloads the menu
            Assert.IsTrue(game.WaitFor(() => GameSession.Scene == "PlayerMenu" && UnityEngine.Object.FindObjectOfType<UI.PlayerMenu>()?.CurrentTab == UI.PlayerMenuTabType.Shipyard && UI.Doors.Instance.IsOpen));
            // Five frames let the reloaded menu open its start popups before CloseAllPopups
            // dismisses them.
            game.Host.Step(5);
            CloseAllPopups(game);
            Escape(game); // in the yard back asks to quit
            Assert.IsTrue(PopupOpen<YesNoPopup>(), "back in the yard asks to quit");
            // The quit prompt's text must come from the Russian locale chosen above.
            StringAssert.Contains("Выйти из игры?", game.Tree(), "in Russian");
            game.Click("No");
            Assert.IsFalse(EngineLoop.QuitRequested);
            // After No, Escape asks again, and Yes sets the quit request.
            Escape(game);
            game.Click("Yes");
            Assert.IsTrue(EngineLoop.QuitRequested, "yes quits");
        }

        /// <summary>Back closes the popups that the start opened, one by one.</summary>
        private static void CloseAllPopups(GameSession game)
        {
            // At most five Escapes are tried. If a popup is still open after them, the assert
            // below fails.
            for (var i = 0; i < 5 && PopupManager.Instance.IsAnyPopupOpened(); i++)
            {
                Escape(game);
            }
            Assert.IsFalse(PopupManager.Instance.IsAnyPopupOpened());
        }

        private static void Escape(GameSession game)
        {
            // Press and release fall in separate frames, so the game sees the key go down in one
            // step and up in the next.
            Input.PressKey(KeyCode.Escape);
            game.Host.Step();
            Input.ReleaseKey(KeyCode.Escape);
            game.Host.Step();
        }

        [Test]
        public void J30_RatePrompt_ShowsAtLevelThree_LaterSetsItAside()
        {
            using var game = Veteran();
            Assert.IsTrue(game.WaitFor(() => PopupOpen<RateGamePopup>()), "level 3 asks for a rating");
            StringAssert.Contains("Please rate us!", game.Tree());
            game.Click("Later");
            Assert.IsFalse(PopupOpen<RateGamePopup>());
            // The restart checks that the set-aside decision outlives the session.
            game.Restart();
            Assert.IsTrue(game.WaitForScene(SceneName.PlayerMenu));
            // Ten frames give the prompt time to appear if it were going to.
            game.Host.Step(10);
            Assert.IsFalse(PopupOpen<RateGamePopup>(), "not again on the level it was set aside");
        }

        [Test]
        public void J30_RateRules_StagesThenEveryFewLevels_NoStopsForGood()
        {
            using var game = Veteran();
            var service = Resolve<RateGameService>();
            var player = PlayerData.Instance;
            var s = Settings.Instance;
            // Deleting the stored set-aside level keeps the Later from other runs from hiding the
            // prompt.
            PlayerPrefs.DeleteKey("LastReachedLevelOnSetAside");
            // The indexer initializers overwrite a key that appears twice instead of throwing. If
            // stage 1 + 1 equals stage 2, both entries say true, and the later one wins.
            var expected = new Dictionary<int, bool>
            {
                [s.RateGamePlayerLevelStage1] = true, [s.RateGamePlayerLevelStage1 + 1] = s.RateGamePlayerLevelStage1 + 1 == s.RateGamePlayerLevelStage2,
                [s.RateGamePlayerLevelStage2] = true, [s.RateGamePlayerLevelStage2 + s.RateGamePerPlayerLevelAfterStage2] = true,
                [s.RateGamePlayerLevelStage2 + s.RateGamePerPlayerLevelAfterStage2 + 1] = s.RateGamePerPlayerLevelAfterStage2 == 1,
            };
            foreach (var pair in expected)
            {
                player.PlayerLevel = pair.Key;
                Assert.AreEqual(pair.Value, service.IsRateGameNeeded(), "level " + pair.Key);
            }
            // At stage 2 the prompt would be due, so the false below can only come from the "no
            // need anymore" call.
            player.PlayerLevel = s.RateGamePlayerLevelStage2;
            service.SetRateGameIsNoNeedAnymore();
            Assert.IsFalse(service.IsRateGameNeeded(), "never again");
        }

        [Test]
        public void J3_Convert_ActiveLocaleThenEnglishThenTheKey_AndLocalizedTime()
        {
            // A fresh start, not a veteran: the checks run in the intro scene, where the localizer
            // is already loaded.
            using var game = GameSession.Start();
            Assert.IsTrue(game.WaitForScene(SceneName.IntroScene));
            var localizer = Localizer.Instance;
            localizer.SwitchLocale("ru");
            Assert.AreEqual("ru", Localizer.SelectedLocale, "the choice is kept");
            Assert.AreEqual("Да", localizer.Convert("%YES%"), "the active locale");
            Assert.AreEqual("Connect", localizer.Convert("%CONNECT%"), "missing in ru: English");
            Assert.AreEqual("%NO_SUCH_KEY%", localizer.Convert("%NO_SUCH_KEY%"), "missing everywhere: the key");
            // 90061 = 86400 + 3600 + 60 + 1: one day, one hour and one minute. The leftover second
            // is not shown.
            Assert.AreEqual("1д 1ч 1м", localizer.GetLocalizedTime(90061));
            Assert.AreEqual("0ч 1м", localizer.GetLocalizedTime(5), "under a minute shows one minute");
            localizer.SwitchLocale("en");
            // Switching back to English restores the English text for the same key.
            Assert.AreEqual("Yes", localizer.Convert("%YES%"));
        }
    }
}
