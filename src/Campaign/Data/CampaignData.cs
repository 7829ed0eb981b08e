/*
 * Saved progress of one campaign, as a list of action states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Campaign.Data
{
    [Serializable]
    public class CampaignData
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("a")]
        public List<CampaignActionData> Actions = new List<CampaignActionData>();

        /// <summary>
        /// True only when every action is completed; an empty list also counts as completed.
        /// </summary>
        public bool IsCompleted => Actions.All(x => x.IsCompleted);
    }
}
