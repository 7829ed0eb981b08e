/*
 * JSON model of one league's standings, read from short keys, with current and previous top rows.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Tournament
{
    public class TournamentTable
    {
        [JsonProperty("l")] private string LeagueId { get; set; }
        [JsonProperty("ct")] public List<TournamentTableRow> CurrentTop { get; private set; }
        [JsonProperty("pt")] public List<TournamentTableRow> PreviousTop { get; private set; }
    }
}
