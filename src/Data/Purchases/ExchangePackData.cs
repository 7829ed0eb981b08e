/*
 * Holds an exchange pack's id and count, which Newtonsoft.Json reads and writes under the short
 * keys "id" and "c".
 */
using Newtonsoft.Json;

namespace Data.Purchases
{
    public class ExchangePackData
    {
        /// <summary>
        /// With no arguments, Id stays null and Count stays zero.
        /// </summary>
        public ExchangePackData(string id = null, int count = 0)
        {
            Id = id;
            Count = count;
        }

        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("c")]
        public int Count { get; private set; }
    }
}
