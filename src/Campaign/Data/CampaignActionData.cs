/*
 * Saved state of one campaign action, keyed by id and serialized with short JSON names;
 * IsCompleted is computed, not stored.
 */
using System;
using Newtonsoft.Json;

namespace Campaign.Data
{
    [Serializable]
    public class CampaignActionData
    {
        [JsonProperty("id")]
        public string Id;
        
        [JsonProperty("s")]
        public CampaignActionState State { get; set; }
        
        [JsonIgnore]
        public bool IsCompleted => State == CampaignActionState.Completed;
    }
}
