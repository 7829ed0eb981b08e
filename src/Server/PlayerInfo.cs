/*
 * Player summary read from the JSON keys named in the attributes; all numbers are longs.
 */
using Newtonsoft.Json;

namespace Server
{
	[System.Serializable]
	public class PlayerInfo
	{
		[JsonProperty("playerId")]
		public long PlayerId;
		[JsonProperty("nickname")]
		public string Nickname;
		[JsonProperty("level")]
		public long Level;
		[JsonProperty("softCurrency")]
		public long SoftCurrency;
		[JsonProperty("hardCurrency")]
		public long HardCurrency;
	}
}
