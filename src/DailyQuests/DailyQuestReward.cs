/*
 * One reward tier of a daily quest, mapped from short JSON keys. MaxLevel is the exclusive level
 * bound used to pick the tier.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace DailyQuests
{
    [System.Serializable]
    public class DailyQuestReward
    {
        [JsonProperty("lvl")]
        public int MaxLevel;
        [JsonProperty("hard")]
        public int RewardHard;
        [JsonProperty("soft")]
        public int RewardSoft;
        [JsonProperty("xp")]
        public int Xp;
    }
}
