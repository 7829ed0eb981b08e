/*
 * Rewarded-video limits from JSON: a level cap, a celestium reward, a cooldown in minutes and an
 * attempt count.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Serialization;

namespace Data
{
	[Serializable]
	public class RewardedVideoSettings
	{
		[JsonProperty("maxLevel")]
		public int MaxLevel;
		/// <summary>
		/// Lets Unity load values saved under the old field name "Selestium".
		/// </summary>
		[FormerlySerializedAs("Selestium")] 
		[JsonProperty("celestium")]
		public int Celestium;
		[JsonProperty("coolDownMinutes")]
		public int CoolDownMinutes;
		[JsonProperty("attemptsCount")]
		public int AttemptsCount;
	}
}
