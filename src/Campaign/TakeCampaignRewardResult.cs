/*
 * Server reply to taking a campaign reward: a success flag, the updated campaign progress, and the
 * player's new level, experience and both currencies.
 */
using Campaign.Data;
using Newtonsoft.Json;
using Server.Response;

namespace Campaign
{
    public class TakeCampaignRewardResult : IResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("campaign")]
        public CampaignData Campaign { get; set; }

        [JsonProperty("newLevel")]
        public int Level { get; set; }

        [JsonProperty("newExp")]
        public long Experience { get; set; }

        [JsonProperty("newSoft")]
        public int Soft { get; set; }

        [JsonProperty("newHard")]
        public int Hard { get; set; }

        /// <summary>
        /// Logs only the player totals; Success and Campaign are left out.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(Level)}: {Level}, {nameof(Experience)}: {Experience}, " +
                   $"{nameof(Soft)}: {Soft}, {nameof(Hard)}: {Hard}";
        }
    }
}
