/*
 * A lazily created singleton that owns one replay recorder from ProviderFactory and tracks whether
 * a recording was started and finished. Init creates the provider once, and only while enabled.
 * DeInit drops the provider, so a later Init makes a new one. Queries return false when there is
 * no provider, and StartRecord proceeds only when the provider is supported, idle and ready.
 */
using System.Collections.Generic;
using Utils.ReplayRecord.Providers;

namespace Utils.ReplayRecord
{
    public class ReplayRecordManager
    {
        private IReplayRecorder provider;
        /// <summary>
        /// True after a StopRecord that followed a successful StartRecord; cleared by the next
        /// start, and kept across DeInit.
        /// </summary>
        private bool isRecorded;
        private bool isRecordingStarted;

        private static ReplayRecordManager instance;

        public static ReplayRecordManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ReplayRecordManager();
                }

                return instance;
            }
        }
        
        /// <summary>
        /// Checked only by Init, so disabling does not affect a provider that already exists.
        /// </summary>
        private bool isEnabled = true;

        private ReplayRecordManager()
        {
        }

        public void Init()
        {
            if (!isEnabled)
            {
                return;
            }

            if (provider != null)
            {
                return;
            }

            provider = ProviderFactory.Instantiate();
            // The result is only logged; the provider is kept even when it reports failure.
            provider.Init(
                (success, error) =>
                {
                    DebugWrapper.Log("Replay Record Manager : Replay Provider Was Initialized With Result : " +
                                     success);
                }
            );
        }

        public void DeInit()
        {
            provider?.DeInit();
            provider = null;
        }

        public bool IsRecording()
        {
            return provider?.IsRecording() ?? false;
        }

        public bool IsRecorded()
        {
            return isRecorded;
        }

        public bool IsSupported()
        {
            return provider?.IsSupported() ?? false;
        }

        public bool IsReadyForRecording()
        {
            return provider?.IsReadyForRecording() ?? false;
        }

        public bool IsEnabled()
        {
            return isEnabled;
        }

        public void StartRecord()
        {
            // With no provider IsSupported() is false, so provider is non-null inside this block.
            if (IsSupported() && !IsRecording() && IsReadyForRecording())
            {
                provider.StartRecord();
                isRecorded = false;
                isRecordingStarted = true;
            }
        }

        public void StopRecord(Dictionary<string, object> meta = null)
        {
            // Uses the manager's own flag rather than provider.IsRecording, so each start forwards
            // at most one stop.
            if (isRecordingStarted)
            {
                provider.StopRecord(meta);
                isRecordingStarted = false;
                isRecorded = true;
            }
        }

        public void Share()
        {
            provider?.Share();
        }

        /// <summary>
        /// Takes effect only at the next Init.
        /// </summary>
        public void SetEnabled(bool state)
        {
            isEnabled = state;
        }
    }
}
