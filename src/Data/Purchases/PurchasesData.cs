/*
 * Saved purchase state: the last sale identifier and the list of chest states, which starts out
 * empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data.Purchases
{
    [System.Serializable]
    public class PurchasesData
    {
        [JsonProperty("lastSale")]
        public string LastSale;

        [JsonProperty("chests")]
        public List<ChestData> Chests = new List<ChestData>();
    }
}
