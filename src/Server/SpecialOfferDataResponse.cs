/*
 * Special offer state as sent by the server: bundle id, state, timing values and chest status.
 */
using System;
using Data.SpecialOffer;
using Newtonsoft.Json;

namespace Server
{
	[Serializable]
	public class SpecialOfferDataResponse
	{
		[JsonProperty("bundleId")]
		public string BundleId;
		[JsonProperty("state")]
		public StarterPackState State;
		[JsonProperty("timeLeft")]
		public long TimeLeft;
		[JsonProperty("timeOfStart")]
		public long TimeOfStart;
		[JsonProperty("chestOpened")]
		public bool ChestOpened;
		[JsonProperty("chestTimeLeft")]
		public long ChestTimeLeft;
		[JsonProperty("chestRestorationTimeLeft")]
		public long ChestRestorationTimeLeft;

		public override string ToString()
		{
			// Prints only bundle id, time left and state; the chest fields are left out.
			return "{" + BundleId + "," + TimeLeft + "," + State + "}";
		}
	}
}
