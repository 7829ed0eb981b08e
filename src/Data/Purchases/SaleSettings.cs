/*
 * Settings for one sale: id, enabled flag, description, value text, type, credits on first
 * purchase, required level and conversion filters. It also holds a start time, an available time
 * and the purchases it overrides. Each entry in PurchasesOnSale swaps an original bundle for an
 * override bundle.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data.Purchases
{
	[System.Serializable]
	public class SaleSettings
	{
		[JsonProperty("id")] 
		public string Id;
		
		[JsonProperty("enabled")]
		public bool Enabled;
		
		[JsonProperty("descriptionId")]
		public string DescriptionId;

		[JsonProperty("saleValue")]
		public string SaleValue;

		[JsonProperty("type")]
		public SaleType Type;

		[JsonProperty("creditsOnFirst")]
		public int CreditsOnFirst;

		[JsonProperty("requiredLevel")] 
		public int RequiredLevel;
		
		[JsonProperty("cf")] 
		public ConversionFilters ConversionFilters = new ConversionFilters();

		[JsonProperty("timeOfStart")]
		public long TimeOfStart;
		
		[JsonProperty("availableTime")]
		public long AvailableTime;

		[JsonProperty("purchasesOnSale")]
		public List<PurchaseOnSaleSettings> PurchasesOnSale = new List<PurchaseOnSaleSettings>();
	}
}
