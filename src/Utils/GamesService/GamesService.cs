/*
 * Abstracts a platform games service, with a Dummy platform as one option. Callers start it with
 * Init, then Login, and only after that use saves, leaderboards and achievements. Results come
 * back through callbacks and not as return values, so callers must wait for the callback before
 * chaining calls.
 */
using System;

namespace Utils.GamesService
{
	public enum GamesServicePlatform
	{
		Dummy,
		GooglePlayGames,
		GameCenter
	}

	public interface IGamesService
	{
		GamesServicePlatform Platform { get; }
		void Init(Action<bool> onInitCallback);
		void Deinit();
		/// <summary>
		/// The auto flag lets the login attempt run without direct user request.
		/// </summary>
		void Login(Action<bool> onLoginCallback, bool auto = false);
		bool LogoutIsPossible();
		void Logout();
		bool IsLoggedIn();
		/// <summary>
		/// The callback receives the loaded bytes plus a string.
		/// </summary>
		void LoadGameProgress(string saveName, Action<byte[], string> onLoadCallback);
		void SaveGameProgress(string saveName, byte[] saveData, Action<bool, string> onSaveCallback);
		void ReportScore(string leaderboardId, long score, Action<bool> onReportCallback);
		void ShowLeaderboardUI(string leaderboardId, Action onUserCloseUI);
		bool IsAchievementUnlocked(string achievementId);
		void ReportAchievement(string achievementId, long progress, Action<bool> onReportCallback);
		void ShowAchievementsUI(Action onUserCloseUI);
		void ResetAllAchievements(Action<bool> onResetCallback);
		string GetUserId();
	}
}
