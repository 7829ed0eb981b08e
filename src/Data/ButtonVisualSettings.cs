/*
 * Plain settings object for button press animation: a scale range plus three durations, each read
 * from and written to JSON under its camelCase key, with defaults used when a key is absent.
 */
using Newtonsoft.Json;

namespace Data
{
    [System.Serializable]
    public class ButtonVisualSettings
    {
        [JsonProperty("minAnimScale")]
        public float MinAnimScale = 0.9f;

        [JsonProperty("maxAnimScale")]
        public float MaxAnimScale = 1.05f;

        [JsonProperty("pressAnimDuration")]
        public float PressAnimDuration = 0.125f;

        [JsonProperty("bounceAnimDuration")]
        public float BounceAnimDuration = 0.09f;

        [JsonProperty("restoreAnimDuration")]
        public float RestoreAnimDuration = 0.05f;
    }
}
