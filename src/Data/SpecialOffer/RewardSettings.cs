/*
 * Reward contents of a special offer: description, main icon type and icon, soft and hard
 * currency, trial durability, and id lists for excluded bonuses, ships, modules and ships to
 * modify. Each list starts empty, so it is non-null unless the JSON supplies null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data.SpecialOffer
{
    [System.Serializable]
    public class RewardSettings
    {
        [JsonProperty("descriptionId")]
        public string DescriptionId;

        [JsonProperty("mainIconType")]
        public MainIconType MainIconType;

        [JsonProperty("mainIcon")]
        public string MainIcon;

        [JsonProperty("softCurrency")]
        public int SoftCurrency;

        [JsonProperty("hardCurrency")]
        public int HardCurrency;

        [JsonProperty("trialDurability")]
        public int TrialDurability;

        [JsonProperty("excludeFromBonuses")]
        public List<string> ExcludeFromBonuses = new List<string>();

        [JsonProperty("shipIds")]
        public List<string> ShipIds = new List<string>();

        [JsonProperty("moduleIds")]
        public List<string> ModuleIds = new List<string>();

        [JsonProperty("modifyShipIds")]
        public List<string> ModifyShipIds = new List<string>();
    }
}
