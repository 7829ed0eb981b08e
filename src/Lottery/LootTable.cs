/*
 * Declares the JSON shape of loot tables: a config holds tables, and each table holds groups of
 * rows. A group carries a probability, an iteration count and a unique-selection flag. A row names
 * a resource type, its own probability, an item id and a count range.
 */
using System.Collections.Generic;
using Data;
using Newtonsoft.Json;

namespace Lottery
{
	public class LootTableConfig
	{
		[JsonProperty("lootTables")]
		public List<LootTable> LootTables { get; set; } = new List<LootTable>();
	}
	
	public class LootTable
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		/// <summary>
		/// The list initializers mean a missing "groups", "rows" or "lootTables" key deserializes
		/// to an empty list rather than null.
		/// </summary>
		[JsonProperty("groups")]
		public List<LootTableGroup> Groups { get; set; } = new List<LootTableGroup>();
	}

	public class LootTableGroup
	{
		[JsonProperty("probability")]
		public float Probability { get; set; }
		
		[JsonProperty("iterations")]
		public int Iterations { get; set; }
		
		[JsonProperty("uniqueSelection")]
		public bool UniqueSelection { get; set; }

		[JsonProperty("rows")]
		public List<LootTableRow> Rows { get; set; } = new List<LootTableRow>();
	}
	
	public class LootTableRow
	{
		/// <summary>
		/// DefaultValueHandling.Include writes the resource type even when it equals the enum's
		/// default, so settings that omit default values do not drop it.
		/// </summary>
		[JsonProperty("t", DefaultValueHandling = DefaultValueHandling.Include)]
		public GameResources.GameResourceType GameResourceType { get; set; }
		
		[JsonProperty("p")]
		public float Probability { get; set; }
		
		[JsonProperty("i")]
		public string ItemId { get; set; }
		
		[JsonProperty("c")]
		public GameResources.CountRange Count { get; set; }
	}
}
