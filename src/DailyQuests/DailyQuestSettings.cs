/*
 * Daily quest definition from JSON: its id and its reward tiers, which GetRewardSettings searches
 * in list order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DailyQuests
{
    [System.Serializable]
    public class DailyQuestSettings
    {
        [JsonProperty("id")]
        public string DailyId;
        [JsonProperty("rewards")]
        public List<DailyQuestReward> Rewards;
    }
}
