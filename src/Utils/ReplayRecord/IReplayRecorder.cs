/*
 * Controls replay recording: initialise with a callback that reports success and a message, check
 * support and readiness, start and stop recording, then share.
 */
using System;
using System.Collections.Generic;

namespace Utils.ReplayRecord
{
	public interface IReplayRecorder
	{
		void Init(Action<bool, string> onInitCallback);
		void DeInit();
		bool IsRecording();
		bool IsSupported(); 
		bool IsReadyForRecording();
		void StartRecord();
		/// <summary>
		/// Metadata is optional and defaults to null.
		/// </summary>
		void StopRecord(Dictionary<string, object> meta = null);
		void Share();
	}
}
