/*
 * Answers league questions from the injected settings, mapping ratings to leagues and building
 * short display names. The rating lookups pick the last league whose MinRating is at or below the
 * rating, so the order of the list decides the result.
 */
using System;
using Data;
using UnityEngine.Assertions;
using Utils.Localization;
using Zenject;

namespace Leagues
{
	public class LeagueService
	{
		const string LeagueShortNameLocalizationKey = "%SHORT_LEAGUE_TITLE%";

		[Inject]
		readonly Settings _settings;
		[Inject]
		readonly Localizer _localizer;

		#region Public methods

		#region League

		/// <summary>
		/// With minimums 0, 1000 and 2000, a rating of 1500 gives the second league. A rating below
		/// every minimum gives null.
		/// </summary>
		public LeagueSettings GetLeagueForRating(int rating)
		{
			return _settings.LeagueConfig.Leagues.FindLast(league => league.MinRating <= rating);
		}

		/// <summary>
		/// Unlike GetLeagueForRating, a rating below every minimum, or an empty list, maps to index
		/// 0 instead of a missing value.
		/// </summary>
		public int GetLeagueIndexForRating(int rating)
		{
			var index = _settings.LeagueConfig.Leagues.FindLastIndex(league => league.MinRating <= rating);
			if (index < 0)
			{
				// First league is here
				return 0;
			}
			
			return index;
		}
		
		public bool IsLastLeague(LeagueSettings league)
		{
			var leagues = _settings.LeagueConfig.Leagues;
			// An empty list is checked first because IndexOf returns -1 there and Count - 1 is
			// also -1, which would otherwise report true.
			return !leagues.IsEmpty() && leagues.IndexOf(league) == leagues.Count - 1;
		}
		
		public LeagueSettings GetNextLeague(LeagueSettings league)
		{
			return _settings.LeagueConfig.GetNextLeague(league);
		}

		/// <summary>
		/// For the third league this yields the localized word, a hyphen and 3. An unknown id
		/// yields an empty string.
		/// </summary>
		public string GetShortLeagueName(string leagueId)
		{
			var leagueNumber = _settings.LeagueConfig.GetLeagueNumber(leagueId);
			var leagueWord = _localizer.Convert(LeagueShortNameLocalizationKey);
			
			if (leagueNumber < 0)
			{
				return "";
			}

			return $"{leagueWord}-{leagueNumber}";
		}
		#endregion
		#endregion
	}
}
