/*
 * Tracks the free bundle cooldown and broadcasts FreeBundleAvailableEvent. The bundle is locked
 * while server time is before the last gained time plus the configured cooldown. Awake publishes
 * the current state. Taking a bundle relocks it and restarts the countdown. When the countdown
 * ends, the bundle is announced as available.
 */
using System.Collections;
using Data;
using Events;
using UnityEngine;

namespace Monitors
{
    public class FreeBundleMonitor : MonoBehaviour
    {
        /// <summary>
        /// Example: last gained at 1000, cooldown 3600, server time 2000 gives 2000 &lt; 4600, so
        /// the bundle is locked.
        /// </summary>
        public static bool FreeBundleLocked => Singleton<PlayerData>.Instance.ServerTime <
                                               Singleton<PlayerData>.Instance.TimeOfLastGainedFreeBundle +
                                               CustomScriptableObject<global::Settings>.Instance.FreeBundleCooldown;

        private IEnumerator _freeBundleCoroutine;

        private void Awake()
        {
            EventManager.Attach<FreeBundleTakenEvent>(OnFreeBundleTaken);
            SetFreeBundleLocked(FreeBundleLocked);
        }

        private void OnDestroy()
        {
            EventManager.Detach<FreeBundleTakenEvent>(OnFreeBundleTaken);
        }

        private void OnFreeBundleTaken(FreeBundleTakenEvent freeBundleTakenEvent)
        {
            SetFreeBundleLocked(true);
        }

        private void SetFreeBundleLocked(bool locked)
        {
            if (!locked)
            {
                EventManager.Send(new FreeBundleAvailableEvent(true));
                return;
            }

            // Stops an earlier countdown so only one is ever pending.
            if (_freeBundleCoroutine != null)
            {
                StopCoroutine(_freeBundleCoroutine);
            }

            // The time remaining until the cooldown ends, read as seconds. With the numbers above,
            // 1000 + 3600 − 2000 = 2600 seconds.
            long delay = Singleton<PlayerData>.Instance.TimeOfLastGainedFreeBundle +
                         CustomScriptableObject<global::Settings>.Instance.FreeBundleCooldown -
                         Singleton<PlayerData>.Instance.ServerTime;
            _freeBundleCoroutine = FreeBundleDelayCoroutine(delay);
            StartCoroutine(_freeBundleCoroutine);

            EventManager.Send(new FreeBundleAvailableEvent(false));
        }

        private IEnumerator FreeBundleDelayCoroutine(long delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            // Unlocks without re-reading FreeBundleLocked; the computed delay is taken as exact.
            SetFreeBundleLocked(false);
        }
    }
}
