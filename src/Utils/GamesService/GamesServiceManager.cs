/*
 * Wraps an IGamesService provider and forwards calls to it, adding a few things. The most recently
 * constructed manager becomes the static Instance. Login and logout outcomes are raised through
 * IsLoggedInStateChanged. ShowAchievementsUI logs in first when needed and, on that path, triggers
 * ServerManager.Instance.Login after the player closes the UI.
 */
using System;

namespace Utils.GamesService
{
    public class GamesServiceManager : IGamesService
    {
        private readonly IGamesService _provider;

        public GamesServiceManager(IGamesService service)
        {
            _provider = service;
            // Each construction overwrites Instance, so the newest manager wins.
            Instance = this;
        }

        public static GamesServiceManager Instance { get; private set; }

        public GamesServicePlatform Platform => _provider.Platform;

        public void Init(Action<bool> onInitCallback)
        {
            _provider.Init(onInitCallback);
        }

        public void Deinit()
        {
            // Only Deinit tolerates a null provider; the other methods dereference it directly.
            _provider?.Deinit();
        }

        public void Login(Action<bool> onLoginCallback, bool auto = false)
        {
            _provider.Login(b =>
            {
                // The state event fires before the caller's callback, so listeners see the new
                // state first; onLoginCallback must not be null.
                IsLoggedInStateChanged(b);
                onLoginCallback(b);
            }, auto);
        }

        public bool LogoutIsPossible()
        {
            return _provider.LogoutIsPossible();
        }

        public void Logout()
        {
            _provider.Logout();
            // Raised as soon as the provider call returns, without waiting for any confirmation
            // from it.
            IsLoggedInStateChanged(false);
        }

        public bool IsLoggedIn()
        {
            return _provider.IsLoggedIn();
        }

        public void LoadGameProgress(string saveName, Action<byte[], string> onLoadCallback)
        {
            _provider.LoadGameProgress(saveName, onLoadCallback);
        }

        public void SaveGameProgress(string saveName, byte[] saveData, Action<bool, string> onSaveCallback)
        {
            _provider.SaveGameProgress(saveName, saveData, onSaveCallback);
        }

        public void ReportScore(string leaderboardId, long score, Action<bool> onReportCallback)
        {
            _provider.ReportScore(leaderboardId, score, onReportCallback);
        }

        public void ShowLeaderboardUI(string leaderboardId, Action onUserCloseUi)
        {
            _provider.ShowLeaderboardUI(leaderboardId, onUserCloseUi);
        }

        public bool IsAchievementUnlocked(string achievementId)
        {
            return _provider.IsAchievementUnlocked(achievementId);
        }

        public void ReportAchievement(string achievementId, long progress, Action<bool> onReportCallback)
        {
            _provider.ReportAchievement(achievementId, progress, onReportCallback);
        }

        /// <summary>
        /// When logged out, a login is attempted first; if it fails, nothing is shown and
        /// onUserCloseUi is never called.
        /// </summary>
        public void ShowAchievementsUI(Action onUserCloseUi)
        {
            if (_provider.IsLoggedIn())
            {
                _provider.ShowAchievementsUI(onUserCloseUi);
            }
            else
            {
                Login(b =>
                {
                    if (!b)
                    {
                        return;
                    }

                    _provider.ShowAchievementsUI(() =>
                    {
                        onUserCloseUi();
                        // Only the login path adds this server login on close; the
                        // already-logged-in path just forwards onUserCloseUi.
                        ServerManager.Instance.Login();
                    });
                });
            }
        }

        public void ResetAllAchievements(Action<bool> onResetCallback)
        {
            _provider.ResetAllAchievements(onResetCallback);
        }

        public string GetUserId()
        {
            return _provider.GetUserId();
        }

        /// <summary>
        /// Starts with an empty handler, so Login and Logout can invoke it without a null check.
        /// </summary>
        public event Action<bool> IsLoggedInStateChanged = success => { };
    }
}
