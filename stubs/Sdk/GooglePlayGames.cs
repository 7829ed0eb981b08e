// Stand-in for the Google Play Games plug-in (GooglePlayGames, .BasicApi, .BasicApi.SavedGame): local sign-in, achievements and saved games kept in memory (scores are taken when signed in; nothing reads them back).
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using StandIns;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    internal class PlayGamesLocalUser : ILocalUser
    {
        public string id { get; set; } = string.Empty;
        public string userName { get; set; } = string.Empty;
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        private const string UserIdKey = "StandIn.Gpgs.UserId";

        private static PlayGamesPlatform _instance;
        private readonly PlayGamesLocalUser _localUser = new PlayGamesLocalUser();
        private readonly Dictionary<string, Achievement> _achievements = new Dictionary<string, Achievement>();
        private bool _signedIn;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => _instance ??= new PlayGamesPlatform();

        public ILocalUser localUser => _localUser;
        public ISavedGameClient SavedGame { get; } = new SavedGameClient();

        /// <summary>
        /// The configuration is ignored and a bare instance replaces any earlier one. The real
        /// plug-in applies the configuration's settings to its client.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            _instance = new PlayGamesPlatform();
        }

        public static void Activate()
        {
            Social.Active = Instance;
        }

        /// <summary>
        /// Always reports success with no sign-in screen and no network, unlike the real plug-in,
        /// whose sign-in can fail or be cancelled.
        /// </summary>
        public void Authenticate(Action<bool, string> callback)
        {
            SdkLoop.Post(() =>
            {
                _localUser.id = StandInIds.Persistent(UserIdKey, r => "g" + r.Next(10000, 99999) + r.Next(10000, 99999) + r.Next(10000, 99999));
                _localUser.userName = "Player" + _localUser.id.Substring(_localUser.id.Length - 4);
                _signedIn = true;
                callback?.Invoke(true, string.Empty);
            });
        }

        public bool IsAuthenticated() => _signedIn;

        public void SignOut()
        {
            _signedIn = false;
        }

        public Achievement GetAchievement(string achievementId)
        {
            return achievementId != null && _achievements.TryGetValue(achievementId, out var achievement) ? achievement : null;
        }

        public void ReportProgress(string achievementId, double progress, Action<bool> callback)
        {
            if (!IsAuthenticated() || string.IsNullOrEmpty(achievementId))
            {
                SdkLoop.Post(() => callback?.Invoke(false));
                return;
            }
            if (!_achievements.TryGetValue(achievementId, out var achievement))
            {
                _achievements[achievementId] = achievement = new Achievement();
            }
            achievement.IsUnlocked |= progress >= 100.0;
            SdkLoop.Post(() => callback?.Invoke(true));
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            var ok = IsAuthenticated() && !string.IsNullOrEmpty(board);
            SdkLoop.Post(() => callback?.Invoke(ok));
        }

        /// <summary>
        /// No screen is shown: a signed-in player gets UserClosedUI at once. The real plug-in opens
        /// the Play Games achievements screen and reports when the player closes it.
        /// </summary>
        public void ShowAchievementsUI(Action<UIStatus> callback)
        {
            var status = IsAuthenticated() ? UIStatus.UserClosedUI : UIStatus.NotAuthorized;
            SdkLoop.Post(() => callback?.Invoke(status));
        }

        /// <summary>
        /// The leaderboard id is ignored and no screen opens, unlike the real plug-in, which shows
        /// that board.
        /// </summary>
        public void ShowLeaderboardUI(string leaderboardId, Action<UIStatus> callback)
        {
            var status = IsAuthenticated() ? UIStatus.UserClosedUI : UIStatus.NotAuthorized;
            SdkLoop.Post(() => callback?.Invoke(status));
        }

        // Answers at once (the saved games live in memory for the session); the metadata handed out is the game itself.
        private class SavedGameClient : ISavedGameClient
        {
            private readonly Dictionary<string, SavedGameMetadata> _games = new Dictionary<string, SavedGameMetadata>();

            /// <summary>
            /// The data source and resolution strategy are ignored, since only one in-memory copy
            /// of each save ever exists here.
            /// </summary>
            public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
                Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                if (!Instance.IsAuthenticated())
                {
                    callback?.Invoke(SavedGameRequestStatus.AuthenticationError, null);
                    return;
                }
                if (!_games.TryGetValue(filename, out var game))
                {
                    _games[filename] = game = new SavedGameMetadata();
                }
                callback?.Invoke(SavedGameRequestStatus.Success, game);
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
            {
                if (!(metadata is SavedGameMetadata game))
                {
                    completedCallback?.Invoke(SavedGameRequestStatus.BadInputError, null);
                    return;
                }
                completedCallback?.Invoke(SavedGameRequestStatus.Success, (byte[]) game.Data.Clone());
            }

            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
                Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                if (!(metadata is SavedGameMetadata game))
                {
                    callback?.Invoke(SavedGameRequestStatus.BadInputError, null);
                    return;
                }
                game.Data = (byte[]) (updatedBinaryData ?? Array.Empty<byte>()).Clone();
                callback?.Invoke(SavedGameRequestStatus.Success, game);
            }
        }

        private class SavedGameMetadata : ISavedGameMetadata
        {
            public byte[] Data { get; set; } = Array.Empty<byte>();
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }

    public class Achievement
    {
        public bool IsUnlocked { get; internal set; }
    }

    public enum UIStatus
    {
        NotAuthorized,
        UserClosedUI
    }

    public enum DataSource
    {
        ReadCacheOrNetwork
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum ConflictResolutionStrategy
    {
        UseLongestPlaytime
    }

    public enum SavedGameRequestStatus
    {
        Success,
        AuthenticationError,
        BadInputError
    }

    public interface ISavedGameMetadata
    {
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);

        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    // The description and played time a save carries are taken and let go: nothing reads them back.
    public struct SavedGameMetadataUpdate
    {
        public struct Builder
        {
            public Builder WithUpdatedDescription(string description) => this;

            public Builder WithUpdatedPlayedTime(TimeSpan playedTime) => this;

            public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate();
        }
    }
}
