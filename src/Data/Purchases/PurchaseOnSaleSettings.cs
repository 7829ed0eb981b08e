/*
 * Maps an original bundle id to an override bundle id and a rate type, read from JSON key
 * "overrideRateType".
 */
using Newtonsoft.Json;

namespace Data.Purchases
{
    [System.Serializable]
    public class PurchaseOnSaleSettings
    {
        [JsonProperty("originalBundleId")]
        public string OriginalBundleId;

        [JsonProperty("overrideBundleId")]
        public string OverrideBundleId;

        [JsonProperty("overrideRateType")]
        public RateType RateType;
    }
}
