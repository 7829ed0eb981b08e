/*
 * Settings for one booster, parsed from short JSON keys: costs, name, icon, type, a hex color
 * string, and multiplier and increment effects.
 */
using Attributes;
using Newtonsoft.Json;
using UnityEngine;

namespace Data.Boosters
{
    /// <summary>
    /// Класс содержащий данные для конкретного бустера
    /// </summary>
    [System.Serializable]
    public class BoosterSettings
    {
        /// <summary>
        /// Hex color without the leading '#'. It is passed to ColorString and is the fallback in
        /// GetColor.
        /// </summary>
        private const string DEFAULT_COLOR_STRING = "23E3E4";

        [JsonProperty("id")]
        public string Id;
        [JsonProperty("c")]
        [ColorString(DEFAULT_COLOR_STRING)]
        public string Color;
        [JsonProperty("hc")]
        public int HardCost;
        [JsonProperty("sc")]
        public int SoftCost;
        [JsonProperty("m")]
        public float Multiplier = 1;
        [JsonProperty("n")]
        public string Name;
        [JsonProperty("iid")]
        public string IconId;
        [JsonProperty("t")]
        public BoosterType Type;

        [JsonProperty("i")]
        public float Increment;

        /// <summary>
        /// Prefixes '#' to the stored hex. If that fails to parse, the default is used, and it
        /// throws only when the default fails too.
        /// </summary>
        public Color GetColor()
        {
            if (ColorUtility.TryParseHtmlString("#" + Color, out var color))
            {
                return color;
            }

            if (ColorUtility.TryParseHtmlString("#" + DEFAULT_COLOR_STRING, out color))
            {
                return color;
            }

            throw new System.Exception($"Can't parse color string '{Color}' nor default '{DEFAULT_COLOR_STRING}'");
        }

        /// <summary>
        /// A multiplier of 1 and an increment of 0 are neutral, so any other value counts as
        /// enabled.
        /// </summary>
        [JsonIgnore]
        public bool IsMultiplierEnabled => Multiplier != 1f;

        [JsonIgnore]
        public bool IsIncrementEnabled => Increment != 0f;
    }
}
