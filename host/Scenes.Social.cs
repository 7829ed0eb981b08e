// Host (the engine's part): the Social and Options tabs of the PlayerMenu scene and the monitors beside them, built in code.
using System.Linq;
using Monitors;
using Tracking;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void AddSocialParts(PlayerMenu menu)
        {
            TabButton(Placeholders.Get<Button>(menu, "m_socialButton"), PlayerMenuTabType.Social);
            TabButton(Placeholders.Get<Button>(menu, "m_optionsButton"), PlayerMenuTabType.Options);
            // The profile (nickname, league, statistics) has its tab button in the scene, not a field of the menu.
            TabButton(Placeholders.Create<Button>(menu.transform, name: "ProfileButton"), PlayerMenuTabType.Profile);
            SocialTab(menu.transform.Find(nameof(PlayerMenuTabType.Social)));
            OptionsTab(menu.transform.Find(nameof(PlayerMenuTabType.Options)).GetComponentInChildren<Options>(true));
            // Scene objects the code has and nothing else makes: the rate prompt's and the friends
            // reward's monitors, and the deep-link check.
            Placeholders.Create<RateGameMonitor>(menu.transform);
            Placeholders.Create<FriendsClaimMonitor>(menu.transform);
            Placeholders.Create<FBDeepLink>(menu.transform);
            // The settings asset's league icons (art): one per league of the config.
            var settings = Data.CustomScriptableObject<Settings>.Instance;
            var leagues = settings.LeagueConfig?.Leagues?.Count ?? 0;
            if ((settings.leagueIcons?.Length ?? 0) < leagues)
            {
                settings.leagueIcons = Enumerable.Repeat(Placeholders.BlankSprite, leagues).ToArray();
            }
        }

        /// <summary>A menu bar button that switches to its tab.</summary>
        private static void TabButton(Button button, PlayerMenuTabType tab)
        {
            if (button.GetComponent<Image>() == null)
            {
                button.gameObject.AddComponent<Image>();
            }
            var tabButton = button.gameObject.AddComponent<PlayerMenuTabButton>();
            Placeholders.Set(tabButton, "_tabs", tab);
            Placeholders.Set(tabButton, "_activate", new GameObject[0]);
        }

        /// <summary>
        /// The social tab: SocialNavigation over the leaderboard and the friends list, with the two
        /// buttons that switch between them.
        /// </summary>
        private static void SocialTab(Transform tab)
        {
            var leaderboard = tab.GetComponentInChildren<Leaderboard>(true);
            var friends = tab.GetComponentInChildren<FriendsList>(true);

            var template = Placeholders.Get<GameObject>(leaderboard, "m_leagueTemplate");
            new GameObject("Text").AddComponent<Text>().transform.SetParent(template.transform, false);
            new GameObject("Icon").AddComponent<Image>().transform.SetParent(template.transform, false);
            template.SetActive(false);
            Placeholders.Get<GameObject>(leaderboard, "m_leagueEnd").SetActive(false);

            var connect = Placeholders.Get<GameObject>(friends, "m_fbConnect");
            Button(connect.transform, "ConnectFacebook", friends, nameof(FriendsList.ConnectToFB));
            connect.SetActive(false);
            Placeholders.Get<Button>(friends, "_claimButton").name = "ClaimFriendsReward";

            Placeholders.Create<SocialNavigation>(tab, setup: navigation =>
            {
                Placeholders.Set(navigation, "m_leaderboard", leaderboard);
                Placeholders.Set(navigation, "m_friends", friends);
                Placeholders.Set(navigation, "m_friendsButton",
                    Button(navigation.transform, "FriendsButton", navigation, nameof(SocialNavigation.GoToFriends)).gameObject.AddComponent<Image>());
                Placeholders.Set(navigation, "m_leaderboardButton",
                    Button(navigation.transform, "LeaderboardButton", navigation, nameof(SocialNavigation.GoToLeaderboard)).gameObject.AddComponent<Image>());
                Button(navigation.transform, "InviteFriends", navigation.gameObject.AddComponent<InviteFriendsButton>(), nameof(InviteFriendsButton.InviteFBFriends));
            });
        }

        /// <summary>The options screen: its toggles call their handlers, and a button for each action.</summary>
        private static void OptionsTab(Options options)
        {
            Placeholders.Get<Toggle>(options, "m_soundToggle").onValueChanged.AddPersistentListener(options, nameof(Options.ToggleSound));
            Placeholders.Get<Toggle>(options, "m_recordingToggle").onValueChanged.AddPersistentListener(options, nameof(Options.ToggleRecordingEnabled));
            // The credits popup scrolls its text in a scroll view.
            Placeholders.Set(options, "m_creditsPopup", Placeholders.Prefab<UI.Popup.Credits>(setup: credits => Placeholders.Create<ScrollRect>(credits.transform)));
            Placeholders.Set(options, "m_gamesServiceLogos", Enumerable.Repeat(Placeholders.BlankSprite, 3).ToArray());
            Button(options.transform, "Credits", options, nameof(Options.ShowCredits));
            Button(options.transform, "SocialConnect", options, nameof(Options.ConnectToSocialNetwork));
            Button(options.transform, "GamesServiceConnect", options, nameof(Options.ConnectToGamesService));
            Button(options.transform, "Language", options, nameof(Options.SwitchLanguage));
        }
    }
}
