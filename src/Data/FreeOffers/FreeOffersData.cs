/*
 * Saved state of free offers and chests. FreeOfferData keeps a read-only Id set through its
 * constructor, which Newtonsoft fills from the matching id key, plus a mutable Taken flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data.FreeOffers
{
    [System.Serializable]
    public class FreeOfferData
    {
        [JsonProperty("id")]
        public string Id { get; }

        [JsonProperty("taken")]
        public bool Taken { get; set; }

        public FreeOfferData(string id)
        {
            Id = id;
        }
    }

    [System.Serializable]
    public class FreeOffersData
    {
        [JsonProperty("freeOffers")]
        public List<FreeOfferData> FreeOffers = new List<FreeOfferData>();

        [JsonProperty("chests")]
        public List<ChestData> Chests = new List<ChestData>();
    }
}
