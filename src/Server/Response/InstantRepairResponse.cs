/*
 * Instant repair reply with purchases, free offers and currency.
 */
using Data.FreeOffers;
using Data.Purchases;
using Newtonsoft.Json;

namespace Server.Response
{
	public class InstantRepairResponse : IResponse
	{
		[JsonProperty("p")] public PurchasesData Purchases;
		[JsonProperty("f")] public FreeOffersData FreeOffers;
		[JsonProperty("c")] public CurrencyResponse Currency;
	}
}
