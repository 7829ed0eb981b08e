/*
 * JSON record of a chest's bundle id, two timestamps and free repair and opponent-avoid counters,
 * stored under short keys.
 */
using Newtonsoft.Json;

namespace Data
{
    [System.Serializable]
    public class ChestData
    {
        [JsonProperty("id")] public string BundleId;
        [JsonProperty("lot")] public long LastOpenedTime;
        [JsonProperty("t")] public long TimeOfStart;
        [JsonProperty("frl")] public int FreeRepairsCountLeft;
        [JsonProperty("fal")] public int FreeOpponentsAvoidLeft;
    }
}
