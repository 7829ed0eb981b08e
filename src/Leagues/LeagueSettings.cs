/*
 * Describes one league as read from JSON: its id, the minimum rating to enter it, a damage and
 * health bonus, and keys for its name, achievement, image and loot table. The JSON key "cblt"
 * fills ClassBattleLootTableId.
 */
using System;
using Data;
using Data.ShipTrial;
using Newtonsoft.Json;

namespace Leagues
{
	[Serializable]
	public class LeagueSettings
	{
		[JsonProperty("id")]
		public string Id;
		
		[JsonProperty("minRating")]
		public int MinRating;

		[JsonProperty("damageAndHealthBonus")]
		public float DamageAndHealthBonus;

		[JsonProperty("nameKey")]
		public string NameKey;
		
		[JsonProperty("achievementId")]
		public string AchievementId;

		[JsonProperty("imageUrl")]
		public string ImageUrl;

		[JsonProperty("cblt")]
		public string ClassBattleLootTableId;
	}
}
