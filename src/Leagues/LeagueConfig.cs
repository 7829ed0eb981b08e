/*
 * Holds the ordered league list read from JSON and answers questions about a league's position in
 * it.
 */
using System.Collections.Generic;
using Data;
using Newtonsoft.Json;

namespace Leagues
{
	[System.Serializable]
	public class LeagueConfig
	{
		[JsonProperty("leagues")]
		public List<LeagueSettings> Leagues = new List<LeagueSettings>();

		/// <summary>
		/// IndexOf uses equality, which for LeagueSettings is reference identity, so the argument
		/// must be an instance taken from Leagues itself. An unknown league or the last league
		/// gives null.
		/// </summary>
		public LeagueSettings GetNextLeague(LeagueSettings league)
		{
			var leagueIndex = Leagues.IndexOf(league);
			if (leagueIndex < 0)
			{
				return null;
			}
			
			var nextIndex = leagueIndex + 1;
			if (nextIndex >= Leagues.Count)
			{
				return null;
			}
			
			return Leagues[nextIndex];
		}
		
		/// <summary>
		/// Returns a 1-based number: the second league gives 2. An unknown id gives the -1 from
		/// FindIndex.
		/// </summary>
		public int GetLeagueNumber(string leagueId)
		{
			var leagueIndex = Leagues.FindIndex(x => x.Id == leagueId);
			if (leagueIndex < 0)
			{
				return leagueIndex;
			}
			
			return leagueIndex + 1;
		}
	}
}
