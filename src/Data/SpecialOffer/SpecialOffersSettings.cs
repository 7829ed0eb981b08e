/*
 * Holds every special offer and finds an offer by a bundle id it lists.
 */
using Attributes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Data.SpecialOffer
{
    [System.Serializable]
    public class SpecialOffersSettings
    {
        [JsonProperty("offers")]
        [ArrayItemName(nameof(SpecialOfferSettings.BundleIds))]
        public List<SpecialOfferSettings> Offers = new List<SpecialOfferSettings>();

        /// <summary>
        /// Returns the first offer, in list order, whose BundleIds contains id, or null if none
        /// does. A bundle listed in two offers resolves to the earlier one.
        /// </summary>
        public SpecialOfferSettings GetSpecialOffer(string id)
        {
            return Offers.FirstOrDefault(x => x.BundleIds.Contains(id));
        }
    }
}
