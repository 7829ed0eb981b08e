/*
 * Ship schemes data and currency after a scheme sale.
 */
using Newtonsoft.Json;

namespace Server.Response
{
	public class SellShipSchemesResponse : IResponse
	{
		[JsonProperty("s")] public ShipSchemesData SchemesData { get; set; }
		[JsonProperty("c")] public CurrencyResponse Currency { get; set; }
	}
}
