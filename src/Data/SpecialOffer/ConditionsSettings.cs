/*
 * Eligibility bounds for a special offer: player level, duration in game and money spent, each as
 * a min/max pair. It also holds an available time, a deeplink id, conversion filters and bundle
 * ids to exclude. Filters and the exclusion list start as new instances.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Data.SpecialOffer
{
    [System.Serializable]
    public class ConditionsSettings
    {
        [JsonProperty("playerMinLevel")]
        public int PlayerMinLevel;

        [JsonProperty("playerMaxLevel")]
        public int PlayerMaxLevel;

        [JsonProperty("minDurationInGame")]
        public long MinDurationInGame;

        [JsonProperty("maxDurationInGame")]
        public long MaxDurationInGame;

        [JsonProperty("minSpentMoney")]
        public float MinSpentMoney;

        [JsonProperty("maxSpentMoney")]
        public float MaxSpentMoney;

        [JsonProperty("availableTime")]
        public int AvailableTime;

        [JsonProperty("deeplinkId")]
        public string DeeplinkId;

        [JsonProperty("cf")] 
        public ConversionFilters ConversionFilters = new ConversionFilters();

        [JsonProperty("exceptBundles")]
        public List<string> ExceptBundles = new List<string>();
    }
}
