/*
 * An IReplayRecorder that records nothing. Init reports success at once, and it claims support and
 * readiness but never reports recording. Start, stop and share do nothing.
 */
using System.Collections.Generic;

namespace Utils.ReplayRecord.Providers
{
    public class DummyProvider : IReplayRecorder
    {
        public void Init(System.Action<bool, string> onInitCallback)
        {
            onInitCallback?.Invoke(true, string.Empty);
        }

        public void DeInit()
        {
        }

        public bool IsRecording()
        {
            // Always false, so ReplayRecordManager.StartRecord is never blocked by an ongoing
            // recording.
            return false;
        }

        public bool IsSupported()
        {
            return true;
        }

        public bool IsReadyForRecording()
        {
            return true;
        }

        public void StartRecord()
        {
        }

        public void StopRecord(Dictionary<string, object> meta = null)
        {
        }

        public void Share()
        {
        }
    }
}
