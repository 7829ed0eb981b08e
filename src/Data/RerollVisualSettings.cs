/*
 * Colors for the reroll buttons (hard, ad, free) and for the fight button. The defaults are given
 * as Color32 bytes and turned into Color, so 142 becomes about 0.557. Hard and ad share the same
 * default.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
    [System.Serializable]
    public class RerollVisualSettings
    {
        [JsonProperty("rerollHardColor")]
        public Color RerollHardColor = new Color32(0, 142, 128, 255);

        [JsonProperty("rerollAdColor")]
        public Color RerollAdColor = new Color32(0, 142, 128, 255);

        [JsonProperty("rerollFreeColor")]
        public Color RerollFreeColor = new Color32(84, 204, 62, 255);

        [JsonProperty("fightColor")]
        public Color FightColor = new Color32(255, 58, 58, 255);
    }
}
