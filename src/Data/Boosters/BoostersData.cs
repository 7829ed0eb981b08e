/*
 * Response shape for the player's boosters list, where each entry has an id, a count and an
 * enabled value, mapped to JSON keys by Newtonsoft attributes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Server.Response;

namespace Data.Boosters
{
    [Serializable]
    public class BoostersData : IResponse
    {
        [JsonProperty("boosters")]
        public List<BoosterData> Boosters = new List<BoosterData>();
    }

    [Serializable]
    public class BoosterData
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("count")]
        public int Count;

        [JsonProperty("enabled")]
        public string Enabled;
    }
}
