/*
 * Reply to a galaxy slot purchase: exploration data and updated currency.
 */
using GalaxyExploration;
using Newtonsoft.Json;

namespace Server.Response
{
	public class BuyGalaxySlotResponse : IResponse
	{
		[JsonProperty("d")] public GalaxyExplorationData Data { get; set; }
		[JsonProperty("c")] public CurrencyResponse Currency { get; set; }
	}
}
