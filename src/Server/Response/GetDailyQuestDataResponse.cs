/*
 * Daily quest state: whether a reset happened, the next reset time and claimed reward ids.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Server.Response
{
	public class GetDailyQuestDataResponse : IResponse
	{
		[JsonProperty("r")] public bool Reset { get; private set; }
		[JsonProperty("nrt")] public int NextResetTime { get; private set; }
		[JsonProperty("rc")] public List<string> RewardClaimed { get; private set; }
	}
}
