/*
 * Holds the tournament end time and the latest tournament tables, replacing the whole list when
 * set.
 */
using System.Collections.Generic;

namespace Tournament
{
    public class TournamentService
    {
        public int TournamentEndTime { get; set; }

        public void SetTournamentTable(List<TournamentTable> tables) {
            _tables = tables;
        }

        private List<TournamentTable> _tables = new List<TournamentTable>();
    }
}
