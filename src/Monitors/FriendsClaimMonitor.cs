/*
 * Tracks whether friends rewards can be claimed and broadcasts FriendsClaimAvailableEvent with the
 * result. Awake publishes the current state, and each claim event relocks. When a time lock's
 * countdown ends, ClaimLocked is evaluated again, so a lock that still holds keeps the claim
 * locked.
 */
using System.Collections;
using Data;
using Events;
using UnityEngine;

namespace Monitors
{
    public class FriendsClaimMonitor : MonoBehaviour
    {
        /// <summary>
        /// Locked by time or by level; only a time lock starts a countdown from the time fields.
        /// </summary>
        public static bool ClaimLocked => Singleton<PlayerData>.Instance.ServerTime <
                                          Singleton<PlayerData>.Instance.TimeOfNextRewardForFriends || ClaimLockedByLevel;

        /// <summary>
        /// Example: ClaimAvailableLevel 5 with player level 3 gives 5 &gt; 3, so the claim is
        /// locked by level.
        /// </summary>
        public static bool ClaimLockedByLevel =>
            CustomScriptableObject<global::Settings>.Instance.ClaimAvailableLevel >
            Singleton<PlayerData>.Instance.PlayerLevel;

        private IEnumerator _claimCoroutine;

        private void Awake()
        {
            EventManager.Attach<ClaimRewardsFriends>(OnRewardClaimed);
            SetClaimLocked(ClaimLocked);
        }

        private void OnDestroy()
        {
            EventManager.Detach<ClaimRewardsFriends>(OnRewardClaimed);
        }

        /// <summary>
        /// No level-change handler is attached here, so a lock by level alone is re-evaluated only
        /// in Awake or when a countdown ends.
        /// </summary>
        private void OnRewardClaimed(ClaimRewardsFriends claimRewardsFriends)
        {
            // A claim relocks unconditionally; the countdown then comes from the next reward time.
            SetClaimLocked(true);
        }

        private void SetClaimLocked(bool locked)
        {
            if (!locked)
            {
                EventManager.Send(new FriendsClaimAvailableEvent(true));
                return;
            }

            // Cancels an earlier countdown so only one is pending.
            if (_claimCoroutine != null)
            {
                StopCoroutine(_claimCoroutine);
            }

            // When only the level lock applies this is zero or negative, so no countdown is started.
            long delay = Singleton<PlayerData>.Instance.TimeOfNextRewardForFriends - Singleton<PlayerData>.Instance.ServerTime;
            if (delay > 0)
            {
                _claimCoroutine = ClaimDelayCoroutine(delay);
                StartCoroutine(_claimCoroutine);
            }

            EventManager.Send(new FriendsClaimAvailableEvent(false));
        }

        /// <summary>
        /// Example: next reward at 5000 with server time 4400 waits 600 seconds of real time, then
        /// runs SetClaimLocked again with the current lock state.
        /// </summary>
        private IEnumerator ClaimDelayCoroutine(long delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            SetClaimLocked(ClaimLocked);
        }
    }
}
