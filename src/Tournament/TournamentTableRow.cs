/*
 * JSON row of a tournament table: previous rank, nickname and chips.
 */
using Newtonsoft.Json;

namespace Tournament
{
    public class TournamentTableRow
    {
        [JsonProperty("r")] public int PreviousRank { get; set; }
        [JsonProperty("n")] public string Nickname { get; set; }
        [JsonProperty("c")] public int Chips { get; set; }
    }
}
