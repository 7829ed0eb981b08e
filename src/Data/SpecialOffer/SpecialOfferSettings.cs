/*
 * One special offer: its description, bundle ids, sale percent, reward, conditions, optional
 * chest, fake pack values and placement id. Reward and Conditions start as new instances. The
 * chest counts only with a positive Duration.
 */
using Attributes;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Data.SpecialOffer
{
    [System.Serializable]
    public class SpecialOfferSettings
    {
        [JsonProperty("descriptionId")]
        public string DescriptionId;

        [JsonProperty("bundleIds")]
        public List<string> BundleIds = new List<string>();

        [JsonProperty("salePercents")]
        public int SalePercents;

        [JsonProperty("reward")]
        public RewardSettings Reward = new RewardSettings();

        [JsonProperty("conditions")]
        public ConditionsSettings Conditions = new ConditionsSettings();

        [JsonProperty("fakePackAvailableTime")]
        public int FakePackAvailableTime;

        [JsonProperty("fakePackSize")]
        public int FakePackSize;

        [JsonIgnore]
        public bool ChestExists => Chest != null && Chest.Duration > 0;

        /// <summary>
        /// Both the size and the available time must be positive. A zero or negative value in
        /// either one hides the fake pack.
        /// </summary>
        [JsonIgnore]
        public bool FakePackExists => FakePackSize > 0 && FakePackAvailableTime > 0;

        [JsonProperty("chest")]
        public ChestSettings Chest;
        
        [JsonProperty("placementId")]
        public string PlacementId;
    }


}
