/*
 * Starts and stops replay recording around a battle, driven by events: OnRecordStartEvent only
 * arms a pending flag, and Update starts the recording on the first frame the manager is enabled,
 * supported and ready. OnRecordFinishEvent stops the recording and passes battle details as
 * properties. A PlayerPrefs flag is 1 while a recording runs and 0 once it is stopped. When the
 * flow loads, recording is enabled only if the flag is 0, so a session that ended mid-recording
 * leaves recording disabled at the next load.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utils.ReplayRecord
{
    public class ReplayRecordController : MonoBehaviour
    {
        private bool isRecord;

        private const string CheckRecordingId = "CheckRecordingId";

        /// <summary>
        /// Backed by PlayerPrefs, which returns 0 for an absent key, so a first launch reads as not
        /// recording; each write is saved at once so the value outlasts the process.
        /// </summary>
        private static int IsCheckRecording
        {
            get { return PlayerPrefs.GetInt(CheckRecordingId); }
            set
            {
                PlayerPrefs.SetInt(CheckRecordingId, value);
                PlayerPrefs.Save();
            }
        }

        private void Awake()
        {
            EventManager.Attach<OnRecordStartEvent>(OnBattleStart);
            EventManager.Attach<OnRecordFinishEvent>(OnBattleFinished);
            EventManager.Attach<FlowLoadedEvent>(OnFirstTimeFlowLoaded);
        }

        private void OnDestroy()
        {
            EventManager.Detach<OnRecordStartEvent>(OnBattleStart);
            EventManager.Detach<OnRecordFinishEvent>(OnBattleFinished);
            EventManager.Detach<FlowLoadedEvent>(OnFirstTimeFlowLoaded);
            ReplayRecordManager.Instance.DeInit();
        }

        private void OnFirstTimeFlowLoaded(FlowLoadedEvent ev)
        {
            // Recording needs the setting on, the flow state at or past Started, and no recording
            // left unfinished from an earlier run.
            ReplayRecordManager.Instance
                .SetEnabled(Settings.RecordingEnabled && ev.State >= FlowState.Started && IsCheckRecording == 0);
        }

        private void Update()
        {
            if (ReplayRecordManager.Instance.IsEnabled() && isRecord && ReplayRecordManager.Instance.IsSupported() &&
                ReplayRecordManager.Instance.IsReadyForRecording())
            {
                // Set before StartRecord so the flag is already 1 if the process stops during
                // recording; clearing isRecord makes one start per start event.
                IsCheckRecording = 1;
                ReplayRecordManager.Instance.StartRecord();
                isRecord = false;
            }
        }

        private void OnBattleStart(OnRecordStartEvent e)
        {
            if (ReplayRecordManager.Instance.IsEnabled() && ReplayRecordManager.Instance.IsSupported())
            {
                isRecord = true;
            }
        }

        private void OnBattleFinished(OnRecordFinishEvent e)
        {
            if (ReplayRecordManager.Instance.IsEnabled() && ReplayRecordManager.Instance.IsSupported())
            {
                var properties = new Dictionary<string, object>();
                
                properties.Add("Battle Result", e.battleResult);
                properties.Add("Opponent Name", e.opName);
                properties.Add("Player Level", e.pl);
                properties.Add("Player Rating", e.pr);
                properties.Add("Enemy Rating", e.er);
                
                ReplayRecordManager.Instance.StopRecord(properties);
                
                // Cleared only after StopRecord and only when the manager is still enabled and
                // supported; otherwise the flag stays 1.
                IsCheckRecording = 0;
            }
        }

        private void OnApplicationPause(bool state)
        {
            // Acts only while a start is still pending, and on both pause and resume.
            if (isRecord)
            {
                IsCheckRecording = 0;
            }
        }

        public class OnRecordStartEvent : EventManager.IEvent
        {
        }

        public class OnRecordFinishEvent : EventManager.IEvent
        {
            public string battleResult;
            public string opName;
            public int pl;
            public int pr;
            public int er;
        }
    }
}
