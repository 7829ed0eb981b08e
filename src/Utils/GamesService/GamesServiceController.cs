/*
 * A Unity component in front of the injected GamesServiceManager. Init publishes it as the static
 * Instance and starts the service; a successful start triggers an automatic login, and the result
 * is logged and raised through LoginCompleted. Achievement and leaderboard calls take game-side
 * ids and translate them into platform ids through inspector-set tables, matched to the service's
 * current platform. When the app resumes, it logs the service out if the player was logged in
 * before the pause but no longer is. That check is skipped in the LoadShipyard scene and when the
 * service reports logout as impossible.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Zenject;

namespace Utils.GamesService
{
    public class GamesServiceController : MonoBehaviour
    {
        /// <summary>
        /// Zenject fills this field; every member below dereferences it, so injection must happen
        /// before Init or any other call.
        /// </summary>
        [Inject]
        private GamesServiceManager _gamesService;
        
        /// <summary>
        /// Login state sampled when the app pauses and compared when it resumes.
        /// </summary>
        private bool _loggedInBeforePause;

        [SerializeField]
        private AchievementData[] achievementsData;
        
        public static GamesServiceController Instance { get; private set; }

        public bool IsLoggedIn => _gamesService.IsLoggedIn();

        /// <summary>
        /// Instance stays null until this runs.
        /// </summary>
        public void Init()
        {
            Instance = this;
            _gamesService.Init(OnInitCallback);
        }

        public void Login()
        {
            _gamesService.Login(OnLoginCallback);
        }

        private void OnInitCallback(bool result)
        {
            Debug.Log("GamesServiceController :" + (result ? "Init Complete" : "Init Failed"));
            if (result)
            {
                // Passing true requests an automatic login; GPGSProvider skips it while its
                // disable-auto-login flag is set.
                _gamesService.Login(OnLoginCallback, true);
            }
        }

        private void OnLoginCallback(bool result)
        {
            Debug.Log("GamesServiceController :" + (result ? "Login Complete" : "Login Failed"));

            LoginCompleted?.Invoke(result);
        }

        /// <summary>
        /// Starts with an empty handler, so the event is never null when invoked.
        /// </summary>
        public event Action<bool> LoginCompleted = result => { };

        public bool IsAchievementUnlocked(string internalAchievementId)
        {
            return _gamesService.IsAchievementUnlocked(GetAchievementExternalId(internalAchievementId));
        }

        public void ReportAchievement(string internalAchievementId, long progress, Action<bool> onReportCallback)
        {
            _gamesService.ReportAchievement(GetAchievementExternalId(internalAchievementId), progress, onReportCallback);
        }
        
        public void ReportScore(string internalLeaderboardId, long score, Action<bool> onReportCallback)
        {
            _gamesService.ReportScore(GetLeaderboardExternalId(internalLeaderboardId), score, onReportCallback);
        }

        private string GetAchievementExternalId(string internalAchievementId)
        {
            // FindLast lets a later entry override an earlier one with the same internal id; an
            // unknown id yields an empty string, which is still passed to the service.
            var data = Array.FindLast(achievementsData, d => d.internalId == internalAchievementId);
            return data != null ? data.GetExternalId() : string.Empty;
        }

        /// <summary>
        /// Unlike achievements, leaderboards are grouped per platform, each entry holding key/value
        /// pairs from game id to platform id. Example: an entry for GooglePlayGames with the pair
        /// key "best", value "X" makes ReportScore("best", …) send "X".
        /// </summary>
        [SerializeField] private LeaderboardData[] leaderboardsData;
        private string GetLeaderboardExternalId(string leaderboardId)
        {
            var data = Array.FindLast(leaderboardsData, d => d.platform == _gamesService.Platform);
            return data != null ? data.GetExternalId(leaderboardId) : string.Empty;
        }

        /// <summary>
        /// Returning IEnumerator makes Unity run this callback as a coroutine, so the resume branch
        /// can wait across frames.
        /// </summary>
        private IEnumerator OnApplicationPause(bool pauseStatus)
        {
            // The early exit applies to both pause and resume, so in these cases
            // _loggedInBeforePause keeps its older value.
            if (SceneUtils.IsCurrentScene(SceneName.LoadShipyard) || !_gamesService.LogoutIsPossible()) yield break;

            if (pauseStatus)
            {
                _loggedInBeforePause = _gamesService.IsLoggedIn();
            }
            else
            {
                // The comparison happens only after five frames, against the state stored at pause
                // time.
                yield return new YieldInstructions.WaitFrames(5);
                if (_loggedInBeforePause && !_gamesService.IsLoggedIn())
                {
                    // A login lost during the pause leads to an explicit Logout, which also makes
                    // the manager raise IsLoggedInStateChanged(false).
                    _gamesService.Logout();
                }
            }
        }
        
        [Serializable]
        private class AchievementData
        {
            public String internalId;
            public PlatformServiceData[] platforms;

            public String GetExternalId()
            {
                // Reads the platform from the static GamesServiceManager.Instance, not from the
                // injected field, so a manager must have been constructed first.
                var data = Array.FindLast(platforms, p => p.platform == GamesServiceManager.Instance.Platform);
                return data != null ? data.externalId : string.Empty;
            }
            
            [Serializable]
            public class PlatformServiceData
            {
                public GamesServicePlatform platform;
                public String externalId;
            }
        }
        
        [Serializable]
        private class LeaderboardData
        {
            public GamesServicePlatform platform;
            public ExternalIdPair[] pairs;

            public String GetExternalId(string key)
            {
                var data = Array.FindLast(pairs, p => p.key == key);
                return data != null ? data.value : string.Empty;
            }
            
            [Serializable]
            public class ExternalIdPair
            {
                public String key;
                public String value;
            }
        }
        
    }
}
