/*
 * Root of the booster configuration: caps on how many boosters may be selected in each category,
 * and the list of boosters looked up by id.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Data.Boosters
{
    /// <summary>
    /// Класс содержащий все данные для бустеров
    /// </summary>
    [System.Serializable]
    public class BoostersSettings
    {
        [JsonProperty("psbmc")]
        public int ProbabilitySelectedBoostersMaxCount;
        [JsonProperty("csbmc")]
        public int CreditsSelectedBoostersMaxCount;
        [JsonProperty("chsbmc")]
        public int ChipsSelectedBoostersMaxCount;

        [JsonProperty("boosters")]
        public List<BoosterSettings> Boosters = new List<BoosterSettings>();

        public BoosterSettings GetBoosterSettings(string boosterId)
        {
            // Returns the first booster with a matching id, or null when none matches.
            return Boosters.FirstOrDefault(x => x.Id == boosterId);
        }
    }
}
