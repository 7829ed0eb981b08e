/*
 * Configuration for one coordinates entry, read from JSON under short keys. It holds the loot
 * table, scanning energy cost, type, league, icon, purchase costs in both currencies and the
 * expected resources.
 */
using System.Collections.Generic;
using Server.Request;
using Newtonsoft.Json;
using UnityEngine;

namespace GalaxyExploration
{
	[System.Serializable]
	public class GalacticCoordinatesSettings
	{
		[JsonProperty("id")]
		public string Id;
		[JsonProperty("lt")]
		public string LootTableId;
		[JsonProperty("sc")]
		public int ScanningCost;
		[JsonProperty("t")]
		public GalacticCoordinatesType Type;
		[JsonProperty("l")]
		public string LeagueId;
		/// <summary>
		/// GalaxyExplorationService.GetGalaxyModel uses this to load a prefab from the Resources
		/// path "Galaxies/" + IconId.
		/// </summary>
		[JsonProperty("i")]
		public string IconId;
		[JsonProperty("s")]
		public int CostInCredits;
		[JsonProperty("h")]
		public int CostInCelestium;
		/// <summary>
		/// When "r" is absent from the JSON, the initializer leaves this as an empty list instead
		/// of null.
		/// </summary>
		[JsonProperty("r")]
		public List<ExpectedGameResourceSettings> ExpectedGameResources = new List<ExpectedGameResourceSettings>();
	}
}
