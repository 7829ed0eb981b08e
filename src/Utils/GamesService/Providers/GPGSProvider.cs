/*
 * Implements IGamesService on the Google Play Games plugin for Unity. Init configures and
 * activates PlayGamesPlatform, then reports success at once. A PlayerPrefs flag records a failed
 * sign-in or an explicit logout and suppresses later automatic logins until a manual login
 * succeeds. Saved games are opened by name with automatic conflict resolution that prefers the
 * longest playtime, then read or committed in a second asynchronous step. Achievements, scores and
 * their UIs are forwarded to the platform.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Utils.GamesService.Providers
{
    public class GPGSProvider : IGamesService
    {
        /// <summary>
        /// PlayerPrefs key: 1 skips automatic login, 0 or absent lets it run.
        /// </summary>
        private const string DisableAutoLoginKey = "DisableGPGSAutoLogin";
        
        public GamesServicePlatform Platform => GamesServicePlatform.GooglePlayGames;
        
        public void Init(Action<bool> onInitCallback)
        {
            Debug.Log("GPGSProvider : Init");
            PlayGamesPlatform.InitializeInstance(new PlayGamesClientConfiguration.Builder().Build());
            PlayGamesPlatform.DebugLogEnabled = Debug.isDebugBuild;
            PlayGamesPlatform.Activate();
            // Unlike Login, this tolerates a null callback.
            onInitCallback?.Invoke(true);
        }

        public void Deinit()
        {
            Debug.Log("GPGSProvider : DeInit");
        }

        public void Login(Action<bool> onLoginCallback, bool auto = false)
        {
            int disableAutoLogin = PlayerPrefs.GetInt(DisableAutoLoginKey, 0);
            Debug.Log($"GPGSProvider : Login (auto={auto}, disableAuto={disableAutoLogin})");
            // Manual logins always authenticate; automatic ones only when the flag is 0. Example:
            // after Logout stores 1, the controller's startup auto-login returns false without a
            // prompt until a manual login succeeds and stores 0 again.
            if (!auto || disableAutoLogin == 0)
            {
                PlayGamesPlatform.Instance.Authenticate(
                    (b, s) =>
                    {
                        DebugWrapper.Log("PlayGamesPlatform b=" + b + ", s=" + s);
                        // Any failed attempt, manual or automatic, turns off future automatic
                        // logins.
                        PlayerPrefs.SetInt(DisableAutoLoginKey, b ? 0 : 1);
                        onLoginCallback(b);
                    }
                );
            }
            else
            {
                DebugWrapper.Log("AutoLogin disabled");
                // Called synchronously, before Login returns.
                onLoginCallback(false);
            }
        }

        public bool LogoutIsPossible()
        {
            return true;
        }

        public void Logout()
        {
            Debug.Log("GPGSProvider : Logout");
            PlayGamesPlatform.Instance.SignOut();
            // Stops the next launch from signing the player back in automatically.
            PlayerPrefs.SetInt(DisableAutoLoginKey, 1);
        }

        public bool IsLoggedIn()
        {
            Debug.Log("GPGSProvider : IsLoggedIn");
            return PlayGamesPlatform.Instance.IsAuthenticated();
        }

        public void LoadGameProgress(string saveName, Action<byte[], string> onLoadCallback)
        {
            Debug.Log("GPGSProvider : LoadGameProgress");
            var savedGameClient = PlayGamesPlatform.Instance.SavedGame;
            ISavedGameMetadata meta = null;
            OpenSavedGame(saveName, (saveMeta, errorDesc) =>
            {
                // When the save cannot be opened, the error is only logged and onLoadCallback is
                // not invoked.
                if (saveMeta == null)
                {
                    Debug.Log("GamesService: Error while open game save : " + errorDesc);
                    return;
                }

                meta = saveMeta;

                savedGameClient.ReadBinaryData(meta,
                    (status, data) =>
                    {
                        // The status name comes next to the data whatever the outcome, so callers
                        // must check it.
                        onLoadCallback(data, Enum.GetName(typeof(SavedGameRequestStatus), status));
                    });
            });
        }

        public void SaveGameProgress(string saveName, byte[] saveData, Action<bool, string> onSaveCallback)
        {
            Debug.Log("GPGSProvider : SaveGameProgress");

            var savedGameClient = PlayGamesPlatform.Instance.SavedGame;
            ISavedGameMetadata meta = null;
            OpenSavedGame(saveName, (saveMeta, errorDesc) =>
            {
                if (saveMeta == null)
                {
                    Debug.Log("GamesService: Error while open game save : " + errorDesc);
                    return;
                }

                meta = saveMeta;

                var updatedMeta = new SavedGameMetadataUpdate.Builder()
                    .WithUpdatedPlayedTime(TimeSpan.FromSeconds(Time.time))
                    .WithUpdatedDescription("Saved gate at " + DateTime.Now)
                    .Build();

                savedGameClient.CommitUpdate(meta, updatedMeta, saveData,
                    (status, committedMeta) =>
                    {
                        // Success sends an empty message; any other status sends its enum name.
                        if (status == SavedGameRequestStatus.Success)
                        {
                            onSaveCallback(true, string.Empty);
                        }
                        else
                        {
                            onSaveCallback(false, Enum.GetName(typeof(SavedGameRequestStatus), status));
                        }
                    });
            });
        }

        /// <summary>
        /// Load and save both open through here. ReadCacheOrNetwork may serve a cached copy, and
        /// callers treat null metadata as failure.
        /// </summary>
        private void OpenSavedGame(string saveName, Action<ISavedGameMetadata, string> onOpenSaveCallback)
        {
            var savedGameClient = PlayGamesPlatform.Instance.SavedGame;

            savedGameClient.OpenWithAutomaticConflictResolution(saveName,
                DataSource.ReadCacheOrNetwork,
                ConflictResolutionStrategy.UseLongestPlaytime,
                (status, meta) =>
                {
                    onOpenSaveCallback(meta, Enum.GetName(typeof(SavedGameRequestStatus), status));
                });
        }

        public bool IsAchievementUnlocked(string achievementId)
        {
            // False when the platform returns no achievement for the id.
            return PlayGamesPlatform.Instance.GetAchievement(achievementId)?.IsUnlocked ?? false;
        }

        public void ReportAchievement(string achievementId, long progress, Action<bool> onReportCallback)
        {
            Debug.Log("GPGSProvider : ReportAchievement");
            PlayGamesPlatform.Instance.ReportProgress(achievementId, progress, onReportCallback);
        }

        public void ShowAchievementsUI(Action onUserCloseUI)
        {
            Debug.Log("GPGSProvider : ShowAchievementsUI");

            PlayGamesPlatform.Instance.ShowAchievementsUI(
                s => { onUserCloseUI(); }
            );
        }

        public void ReportScore(string leaderboardId, long score, Action<bool> onReportCallback)
        {
            Debug.Log("GPGSProvider : ReportScore");
            // The plugin takes the score first and the leaderboard id second.
            PlayGamesPlatform.Instance.ReportScore(score, leaderboardId, onReportCallback);
        }

        public void ShowLeaderboardUI(string leaderboardId, Action onUserCloseUI)
        {
            Debug.Log("GPGSProvider : ShowLeaderboardUI");

            PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardId, s =>
            {
                // Only a user close calls back; other statuses never invoke onUserCloseUI.
                if (s == UIStatus.UserClosedUI)
                {
                    onUserCloseUI();
                }
            });
        }
        
        public void ResetAllAchievements(Action<bool> onResetCallback)
        {
            Debug.Log("GPGSProvider : ResetAllAchievements");
        }
        
        public string GetUserId()
        {
            // Read through Unity's Social API, which PlayGamesPlatform.Activate makes the active
            // platform.
            return Social.localUser.id;
        }
    }
}
