/*
 * Configuration for the exchange: a minimum level and a list of packs. Each pack has an id, price,
 * value, limit, a ratio-provider flag and display values for icon size and color. The Limit field
 * also encodes two special cases: 0 disables the pack and -1 removes the limit. Any other value is
 * left to the calling code.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Data.Purchases
{
    [System.Serializable]
    public class ExchangeSettings
    {
        [JsonProperty("minLevel")]
        public int MinLevel;

        [JsonProperty("packs")]
        public List<ExchangePackSettings> Packs = new List<ExchangePackSettings>();
    }

    [System.Serializable]
    public class ExchangePackSettings
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("price")]
        public int Price;

        [JsonProperty("value")]
        public int Value;

        [JsonProperty("limit")]
        public int Limit;

        [JsonProperty("ratioProvider")]
        public bool RatioProvider;

        /// <summary>
        /// Range only bounds the value set in the Unity inspector, so JSON can still supply values
        /// outside 0 to 150.
        /// </summary>
        [JsonProperty("iconSize")]
        [Range(0, 150)]
        public int IconSize = 100;

        [JsonProperty("color")]
        public Color Color = new Color(0.137f, 0.89f, 0.894f);

        [JsonIgnore]
        public bool IsPackDisabled => Limit == 0;

        [JsonIgnore]
        public bool IsPackLimitless => Limit == -1;
    }
}
