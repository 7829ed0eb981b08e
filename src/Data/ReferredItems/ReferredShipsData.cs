/*
 * Lists of referred ships, each with an id and a bundle id, plus ship ids to modify; both lists
 * start out empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Data.ReferredItems
{
    [System.Serializable]
    public class ReferredShip
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("bundleId")]
        public string BundleId;

        /// <summary>
        /// Formats as "[id,bundleId]". A null part prints as empty, because string concatenation
        /// treats null as "".
        /// </summary>
        public override string ToString()
        {
            return "[" + Id + "," + BundleId + "]";
        }
    }

    [System.Serializable]
    public class ReferredShipsData
    {
        [JsonProperty("ships")]
        public List<ReferredShip> Ships = new List<ReferredShip>();

        [JsonProperty("modifyShipIds")]
        public List<string> ModifyShipIds = new List<string>();
    }
}
