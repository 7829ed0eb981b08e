/*
 * Chest contents and timing: description, soft and hard currency, duration, restoration, free
 * repairs and free opponent avoids. A Duration of 0 or less makes ChestExists and IsChestExists
 * false.
 */
using Newtonsoft.Json;

namespace Data.SpecialOffer
{
    [System.Serializable]
    public class ChestSettings
    {
        [JsonProperty("descriptionId")]
        public string DescriptionId;

        [JsonProperty("softCurrency")]
        public int SoftCurrency;

        [JsonProperty("hardCurrency")]
        public int HardCurrency;

        [JsonProperty("duration")]
        public int Duration;

        [JsonProperty("restoration")]
        public int Restoration;

        [JsonProperty("freeRepairsCount")]
        public int FreeRepairsCount;

        [JsonProperty("freeOpponentsAvoidCount")]
        public int FreeOpponentsAvoidCount;
    }
}
