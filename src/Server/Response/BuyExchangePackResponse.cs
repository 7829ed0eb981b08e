/*
 * Exchange pack purchase reply: new exchange data plus the resulting soft and hard totals.
 */
using Data.Purchases;
using Newtonsoft.Json;

namespace Server.Response
{
	public class BuyExchangePackResponse : IResponse
	{
		[JsonProperty("d")] public ExchangeData ExchangeData { get; private set; }
		[JsonProperty("s")] public int NewSoft { get; private set; }
		[JsonProperty("h")] public int NewHard { get; private set; }
	}
}
