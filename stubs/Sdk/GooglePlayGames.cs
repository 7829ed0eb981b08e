// Stand-in for the Google Play Games plug-in (GooglePlayGames, .BasicApi, .BasicApi.SavedGame): local sign-in, achievements, scores and saved games kept in memory.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using StandIns;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesLocalUser : ILocalUser
    {
        public string id { get; internal set; } = string.Empty;
        public string userName { get; internal set; } = string.Empty;
        public bool authenticated { get; internal set; }
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        private const string UserIdKey = "StandIn.Gpgs.UserId";

        private static PlayGamesPlatform _instance;
        private readonly PlayGamesLocalUser _localUser = new PlayGamesLocalUser();
        private readonly Dictionary<string, Achievement> _achievements = new Dictionary<string, Achievement>();
        private readonly Dictionary<string, long> _scores = new Dictionary<string, long>();

        private PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            Configuration = configuration;
        }

        public static bool DebugLogEnabled { get; set; }

        // Test hook: whether the next sign-ins succeed (they do by default).
        public static bool StandInSignInSucceeds { get; set; } = true;

        public static PlayGamesPlatform Instance => _instance ??= new PlayGamesPlatform(new PlayGamesClientConfiguration());

        public PlayGamesClientConfiguration Configuration { get; }
        public ILocalUser localUser => _localUser;
        public ISavedGameClient SavedGame { get; } = new SavedGameClient();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            _instance = new PlayGamesPlatform(configuration);
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public void Authenticate(Action<bool, string> callback)
        {
            SdkLoop.Post(() =>
            {
                if (StandInSignInSucceeds)
                {
                    _localUser.id = StandInIds.Persistent(UserIdKey, r => "g" + r.Next(10000, 99999) + r.Next(10000, 99999) + r.Next(10000, 99999));
                    _localUser.userName = "Player" + _localUser.id.Substring(_localUser.id.Length - 4);
                    _localUser.authenticated = true;
                    callback?.Invoke(true, string.Empty);
                }
                else
                {
                    _localUser.authenticated = false;
                    callback?.Invoke(false, "Authentication failed");
                }
            });
        }

        public bool IsAuthenticated() => _localUser.authenticated;

        public void SignOut()
        {
            _localUser.authenticated = false;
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
                _achievements[achievementId] = achievement = new Achievement { Id = achievementId };
            }
            achievement.Progress = Math.Max(achievement.Progress, progress);
            achievement.IsUnlocked = achievement.Progress >= 100.0;
            achievement.LastModifiedTime = DateTime.UtcNow;
            SdkLoop.Post(() => callback?.Invoke(true));
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            var ok = IsAuthenticated() && !string.IsNullOrEmpty(board);
            if (ok)
            {
                _scores[board] = _scores.TryGetValue(board, out var best) ? Math.Max(best, score) : score;
            }
            SdkLoop.Post(() => callback?.Invoke(ok));
        }

        public void ShowAchievementsUI(Action<UIStatus> callback)
        {
            var status = IsAuthenticated() ? UIStatus.UserClosedUI : UIStatus.NotAuthorized;
            SdkLoop.Post(() => callback?.Invoke(status));
        }

        public void ShowLeaderboardUI(string leaderboardId, Action<UIStatus> callback)
        {
            var status = IsAuthenticated() ? UIStatus.UserClosedUI : UIStatus.NotAuthorized;
            SdkLoop.Post(() => callback?.Invoke(status));
        }

        // Answers at once (the saved games live in memory for the session).
        private class SavedGameClient : ISavedGameClient
        {
            private readonly Dictionary<string, (SavedGameMetadata meta, byte[] data)> _games = new Dictionary<string, (SavedGameMetadata, byte[])>();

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
                    game = (new SavedGameMetadata { Filename = filename, IsOpen = true }, Array.Empty<byte>());
                    _games[filename] = game;
                }
                game.meta.IsOpen = true;
                callback?.Invoke(SavedGameRequestStatus.Success, game.meta);
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
            {
                if (metadata == null || !_games.TryGetValue(metadata.Filename, out var game))
                {
                    completedCallback?.Invoke(SavedGameRequestStatus.BadInputError, null);
                    return;
                }
                completedCallback?.Invoke(SavedGameRequestStatus.Success, (byte[]) game.data.Clone());
            }

            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
                Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                if (metadata == null || !_games.TryGetValue(metadata.Filename, out var game))
                {
                    callback?.Invoke(SavedGameRequestStatus.BadInputError, null);
                    return;
                }
                var meta = game.meta;
                meta.Description = updateForMetadata.UpdatedDescription ?? meta.Description;
                meta.TotalTimePlayed = updateForMetadata.UpdatedPlayedTime ?? meta.TotalTimePlayed;
                meta.LastModifiedTimestamp = DateTime.UtcNow;
                _games[metadata.Filename] = (meta, (byte[]) (updatedBinaryData ?? Array.Empty<byte>()).Clone());
                callback?.Invoke(SavedGameRequestStatus.Success, meta);
            }
        }

        private class SavedGameMetadata : ISavedGameMetadata
        {
            public bool IsOpen { get; set; }
            public string Filename { get; set; }
            public string Description { get; set; } = string.Empty;
            public TimeSpan TotalTimePlayed { get; set; }
            public DateTime LastModifiedTimestamp { get; set; }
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
        public string Id { get; set; }
        public double Progress { get; set; }
        public bool IsUnlocked { get; set; }
        public DateTime LastModifiedTime { get; set; }
    }

    public enum UIStatus
    {
        NotAuthorized = -3,
        UserClosedUI = -6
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
        Success = 1,
        AuthenticationError = -3,
        BadInputError = -4
    }

    public interface ISavedGameMetadata
    {
        string Filename { get; }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);

        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    public struct SavedGameMetadataUpdate
    {
        public string UpdatedDescription { get; private set; }
        public TimeSpan? UpdatedPlayedTime { get; private set; }

        public struct Builder
        {
            private string _description;
            private TimeSpan? _playedTime;

            public Builder WithUpdatedDescription(string description)
            {
                _description = description;
                return this;
            }

            public Builder WithUpdatedPlayedTime(TimeSpan playedTime)
            {
                _playedTime = playedTime;
                return this;
            }

            public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate { UpdatedDescription = _description, UpdatedPlayedTime = _playedTime };
        }
    }
}
