/*
 * Layout of one campaign map: its missions, rewards and connectors, the minimum player level, and
 * localization keys derived from the id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Campaign.Settings
{
    [Serializable]
    public class CampaignSettings
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("groupId")]
        public string GroupId;

        [JsonProperty("minLevel")]
        public int MinLevel;

        [JsonProperty("missions")]
        public List<CampaignMissionSettings> Missions = new List<CampaignMissionSettings>();

        [JsonProperty("rewards")]
        public List<CampaignRewardSettings> Rewards = new List<CampaignRewardSettings>();

        [JsonProperty("connectors")]
        public List<CampaignConnectorSettings> Connectors = new List<CampaignConnectorSettings>();

        [JsonIgnore]
        public string DescriptionId => "%" + Id.ToUpper() + "_DESCRIPTION%";

        [JsonIgnore]
        public string NameId => "%" + Id.ToUpper() + "_NAME%";

        [JsonIgnore]
        public string SectorId => "%" + Id.ToUpper() + "_SECTOR%";

        /// <summary>
        /// Yields lazily on each enumeration, so it reflects the lists as they are at that time:
        /// missions by descending row then ascending column, then rewards and connectors in stored
        /// order. The first mission yielded matches the one PrepareForServer starts from.
        /// </summary>
        public IEnumerable<CampaignHexSettings> GetHexSettings()
        {
            foreach (CampaignMissionSettings campaignMissionSettings in Missions.OrderByDescending(x => x.Row)
                .ThenBy(x => x.Column))
            {
                yield return campaignMissionSettings;
            }

            foreach (CampaignRewardSettings campaignRewardSettings in Rewards)
            {
                yield return campaignRewardSettings;
            }
            
            foreach (CampaignConnectorSettings campaignConnectorSettings in Connectors)
            {
                yield return campaignConnectorSettings;
            }
        }
    }
}
