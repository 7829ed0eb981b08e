/*
 * Tutorial resource grant reply bundling tutorial data, currency, galaxy exploration data and
 * boosters; each part maps to its own short JSON key.
 */
using Data.Boosters;
using GalaxyExploration;
using Newtonsoft.Json;

namespace Server.Response
{
	public class TutorialResourcesResponse : IResponse
	{
		[JsonProperty("td")] public Data.TutorialData TutorialData { get; private set; }
		[JsonProperty("c")] public CurrencyResponse Currency { get; private set; }
		[JsonProperty("ged")] public GalaxyExplorationData GalaxyExplorationData { get; private set; }
		[JsonProperty("bs")] public BoostersData BoostersData { get; private set; }
	}
}
