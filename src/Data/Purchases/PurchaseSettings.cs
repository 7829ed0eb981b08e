/*
 * Settings for one purchase: rate type, soft and hard amounts, a ship with its required level,
 * module ids, optional chest settings, a bundle id and credits on first purchase. Visibility is
 * delegated to ConversionFilters, which is stored under key "cf" and starts as a new instance.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Tracking;

namespace Data.Purchases
{
    [System.Serializable]
    public class PurchaseSettings
    {
        [JsonProperty("rateType")]
        public RateType RateType;

        [JsonProperty("soft")]
        public int Soft;

        [JsonProperty("hard")]
        public int Hard;

        [JsonProperty("shipRequiredLevel")]
        public int ShipRequiredLevel;

        [JsonProperty("shipId")]
        public string ShipId;

        [JsonProperty("modules")]
        public List<string> Modules;

        [JsonProperty("chestSettings")]
        public SpecialOffer.ChestSettings ChestSettings;

        [JsonProperty("bundleId")]
        public string BundleId;

        [JsonProperty("creditsOnFirst")]
        public int CreditsOnFirst;

        /// <summary>
        /// True only when chest settings exist and their Duration is positive, so a chest with zero
        /// duration counts as absent.
        /// </summary>
        [JsonIgnore]
        public bool IsChestExists => ChestSettings != null && ChestSettings.Duration > 0;

        /// <summary>
        /// Отображать покупку или нет (сравнивает значения из переданнного json и значения из метки устройства)
        /// </summary>
        /// <param name="conversionData">Метка устройства</param>
        /// <returns>Истина если отображать</returns>
        public bool NeedToShow(ConversionData conversionData)
        {
            return ConversionFilters.Check(conversionData);
        }

        /// <summary>
        /// FormerlySerializedAs lets Unity load values saved under the name DisableFilters into
        /// this field.
        /// </summary>
        [JsonProperty("cf")]
        [UnityEngine.Serialization.FormerlySerializedAs("DisableFilters")]
        public ConversionFilters ConversionFilters = new ConversionFilters();
    }
}
