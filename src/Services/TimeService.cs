/*
 * Reads time: real time since startup from Unity and server time from PlayerData, cast to int.
 */
using UnityEngine;

namespace Services
{
	public class TimeService : ITimeService
	{
		public float RealtimeSinceStartup { get { return Time.realtimeSinceStartup; } }
		public int ServerTime
		{
			get
			{
				return (int)Data.PlayerData.Instance.ServerTime;
			}
		}

		public int SecondsLeftTo(int targetTimeInSeconds)
		{
			// Clamped at 0, so a past target gives 0; target 100 at server time 130 gives 0, not
			// -30.
			return System.Math.Max(0, targetTimeInSeconds - ServerTime);
		}
	}
}
