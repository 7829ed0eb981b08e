/*
 * Waits for a delay fixed at construction: a number of frames, seconds through
 * YieldInstructions.WaitSeconds, or unscaled real seconds through WaitForSecondsRealtime.
 */
using System.Collections;
using UnityEngine;

namespace IntegrationTests.Steps
{
	public class WaitStep : TestStep
	{
		private readonly IEnumerator _delay;

		public WaitStep(int frames)
		{
			_delay = new YieldInstructions.WaitFrames(frames);
		}

		public WaitStep(float seconds, bool realtime = false)
		{
			if (realtime)
			{
				_delay = new WaitForSecondsRealtime(seconds);
				return;
			}
			_delay = new YieldInstructions.WaitSeconds(seconds);
		}

		protected override IEnumerator InternalExecute()
		{
			yield return _delay;
		}
	}
}
