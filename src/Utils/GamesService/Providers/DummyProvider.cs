/*
 * An IGamesService with no backing platform. Every callback fires synchronously and reports
 * success. The player always counts as logged in with every achievement unlocked, logout is
 * reported as impossible, loads return no data, and the user id is null.
 */
using System;

namespace Utils.GamesService.Providers
{
    public class DummyProvider : IGamesService
    {
        public GamesServicePlatform Platform => GamesServicePlatform.Dummy;

        public void Init(Action<bool> onInitCallback)
        {
            onInitCallback(true);
        }

        public void Deinit()
        {
        }

        public void Login(Action<bool> onLoginCallback, bool auto = false)
        {
            onLoginCallback(true);
        }

        public bool LogoutIsPossible()
        {
            // False makes GamesServiceController's resume check return early, so Logout is never
            // reached with this provider.
            return false;
        }

        public void Logout()
        {
        }

        public bool IsLoggedIn()
        {
            // Always true, so GamesServiceManager.ShowAchievementsUI takes its direct path and
            // never triggers a login.
            return true;
        }

        public void LoadGameProgress(string saveName, Action<byte[], string> onLoadCallback)
        {
            // Callers get a null byte array next to a non-empty message and must handle the null
            // payload.
            onLoadCallback(null, "Dummy Call");
        }

        public void SaveGameProgress(string saveName, byte[] saveData, Action<bool, string> onSaveCallback)
        {
            onSaveCallback(true, "Dummy Call");
        }

        public void ReportScore(string leaderboardId, long score, Action<bool> onReportCallback)
        {
            onReportCallback(true);
        }
        
        public void ShowLeaderboardUI(string leaderboardId, Action onUserCloseUI)
        {
            onUserCloseUI();
        }

        public bool IsAchievementUnlocked(string achievementId)
        {
            return true;
        }

        public void ReportAchievement(string achievementId, long progress, Action<bool> onReportCallback)
        {
            onReportCallback(true);
        }

        public void ShowAchievementsUI(Action onUserCloseUI)
        {
            onUserCloseUI();
        }

        public void ResetAllAchievements(Action<bool> onResetCallback)
        {
            onResetCallback(true);
        }

        public string GetUserId()
        {
            // Callers of GetUserId must handle null with this provider.
            return null;
        }
    }
}
