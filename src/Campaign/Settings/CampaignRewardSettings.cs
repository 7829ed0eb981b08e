/*
 * Reward hex granting currencies, experience, and an optional pilot part and module; MissionId
 * ties it to a mission once the campaign settings are prepared.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Campaign.Settings
{
    [Serializable]
    public class CampaignRewardSettings : CampaignHexSettings
    {
        [JsonProperty("softCurrency")]
        public int SoftCurrency;

        [JsonProperty("hardCurrency")]
        public int HardCurrency;

        [JsonProperty("experience")]
        public int Experience;

        [JsonProperty("pilotPartId")]
        public string PilotPartId;

        /// <summary>
        /// Defaults to empty rather than null when the JSON omits it.
        /// </summary>
        [JsonProperty("moduleName")]
        public string ModuleName = "";

        [JsonProperty("mission")]
        public string MissionId { get; set; }

        public CampaignRewardSettings(string id, Vector2 coords) : base(coords)
        {
            Id = id;
        }
    }
}
