/*
 * Configuration for a ship trial: id, active flag, ship, durability, a preview level and a min/max
 * level range, try and buy offer durations, placement id and conversion filters. ConversionFilters
 * has no initializer here, so it stays null when "cf" is missing from the JSON.
 */
using Newtonsoft.Json;

namespace Data.ShipTrial
{
    [System.Serializable]
    public class ShipTrialSettings
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("active")]
        public bool IsActive;

        [JsonProperty("shipId")]
        public string ShipId;

        [JsonProperty("durability")]
        public int Durability;

        [JsonProperty("previewLevel")]
        public long PreviewLevel;

        [JsonProperty("minLevel")]
        public long MinLevel;

        [JsonProperty("maxLevel")]
        public long MaxLevel;

        [JsonProperty("tryOfferTime")]
        public long TryOfferTime;

        [JsonProperty("buyOfferTime")]
        public long BuyOfferTime;
        
        [JsonProperty("placementId")]
        public string PlacementId;

        [JsonProperty("cf")]
        public ConversionFilters ConversionFilters;
    }
}
