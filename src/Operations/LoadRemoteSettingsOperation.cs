/*
 * Waits for Unity's RemoteSettings to report an update before completing. It listens from Awake so
 * an update that arrives before the step starts is remembered. It then completes at once, or after
 * either an update or a timeout. A timeout still completes the step, so later steps run even
 * without remote values.
 */
using System.Collections;
using UnityEngine;

namespace Operations
{
    public class LoadRemoteSettingsOperation : AbstractOperation
    {
        [SerializeField]
        private int _timeout = 15; // In seconds

        private bool _initialized;

        private void Awake()
        {
            RemoteSettings.Updated += OnSettingsUpdated;
        }

        private void OnDestroy()
        {
            RemoteSettings.Updated -= OnSettingsUpdated;
        }

        private void OnSettingsUpdated()
        {
            _initialized = true;
        }

        protected override void StartOperationInternal()
        {
            if (_initialized)
            {
                CompleteOperation();
                return;
            }

            StartCoroutine(CheckCoroutine());
        }

        private IEnumerator CheckCoroutine()
        {
            float deadline = Time.realtimeSinceStartup + _timeout;
            // Checked once per frame. Example: started at 10 s with a 15 s timeout, the step
            // completes no later than just after 25 s.
            yield return new WaitUntil(() => _initialized || deadline < Time.realtimeSinceStartup);

            CompleteOperation();
        }
    }
}
