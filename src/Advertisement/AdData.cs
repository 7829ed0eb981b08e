/*
 * Holds an ad reset time read from the JSON key "nrt".
 */
using Newtonsoft.Json;

namespace Advertisement
{
    public class AdData
    {
        [JsonProperty("nrt")]
        public int NextResetTime { get; private set; }
    }
}
