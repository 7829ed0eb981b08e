/*
 * Currency after collecting the friends reward and the next reset time.
 */
using Newtonsoft.Json;

namespace Server.Response
{
	public class CollectRewardForFriendsResponse : IResponse
	{
		[JsonProperty("c")] public CurrencyResponse Currency { get; set; }
		[JsonProperty("t")] public long NextResetTime { get; set; }
	}
}
