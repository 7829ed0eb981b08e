/*
 * Level, experience, rating as longs and a nested currency block.
 */
using Newtonsoft.Json;

namespace Server.Response
{
	public class PlayerValuesResponse : IResponse
	{
		[JsonProperty("l")] public long Level { get; private set; }
		[JsonProperty("e")] public long Experience { get; private set; }
		[JsonProperty("r")] public long Rating { get; private set; }
		[JsonProperty("c")] public CurrencyResponse Currency { get; private set; }
	}
}
