/*
 * Scanner energy restore reply: exploration data and updated currency.
 */
using GalaxyExploration;
using Newtonsoft.Json;

namespace Server.Response
{
	public class RestoreScannerEnergyResponse : IResponse
	{
		[JsonProperty("d")] public GalaxyExplorationData Data { get; private set; }
		[JsonProperty("c")] public CurrencyResponse Currency { get; private set; }
	}
}
