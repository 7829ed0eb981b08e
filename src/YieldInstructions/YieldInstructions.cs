/*
 * Coroutine waits driven by MoveNext: one counts down frames, while the other two wait on scaled
 * or unscaled time, with the target time fixed on the first MoveNext rather than at construction.
 */
using Generics;

namespace YieldInstructions
{
	public class WaitFrames : CustomEnumerator
	{
		private int _framesLeft;

		public WaitFrames(int frames)
		{
			_framesLeft = frames;
		}

		public override bool MoveNext()
		{
			// A count of zero or less finishes on the first call; a count of 3 returns true three
			// times.
			if (_framesLeft > 0)
			{
				_framesLeft--;
				return true;
			}
			return false;
		}
	}

	public class WaitSeconds : CustomEnumerator
	{
		private readonly float _time;
		private float _targetTime;
		private bool _initialized;

		public WaitSeconds(float seconds)
		{
			_time = seconds;
		}

		public override bool MoveNext()
		{
			// The clock starts at the first poll, so time between construction and the first yield
			// is not counted.
			if (!_initialized)
			{
				_targetTime = UnityEngine.Time.time + _time;
				_initialized = true;
			}
			return _targetTime > UnityEngine.Time.time;
		}
	}

	public class WaitSecondsRealtime : CustomEnumerator
	{
		private readonly float _time;
		private float _targetTime;
		private bool _initialized;

		public WaitSecondsRealtime(float seconds)
		{
			_time = seconds;
		}

		public override bool MoveNext()
		{
			if (!_initialized)
			{
				_targetTime = UnityEngine.Time.unscaledTime + _time;
				_initialized = true;
			}
			return _targetTime > UnityEngine.Time.unscaledTime;
		}
	}
}
