/*
 * Slot data linking a player name to a list of ship builds and the selected build index. An older
 * string-based slot format is also converted: it parses embedded JSON ship strings into ShipData
 * objects and wraps them in OpponentData.
 */
using System;
using System.Collections.Generic;
using Data.Modules;
using Newtonsoft.Json;
using Serializer;

namespace Data
{
	public class SlotData
	{
		[JsonProperty("builds", Order = 0)]
		public List<ShipBuildData> Builds { get; set; }

		[JsonProperty("buildIndex", Order = 1)]
		public int BuildIndex { get; set; }

		[JsonProperty("playerName", Order = 2)]
		public string playerName;

		/// <summary>
		/// DefaultValueHandling.Ignore omits false when writing and leaves false when the key is
		/// missing.
		/// </summary>
		[JsonProperty("IsTrial", Order = 4, DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool IsTrial;
		
		[JsonProperty("winStreakReward", Order = 5, DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool CanClaimWinStreakReward;
		
		/// <summary>
		/// Null when Builds is null. An index outside the list still throws.
		/// </summary>
		[JsonIgnore]
		public ShipBuildData CurrentBuildData => Builds?[BuildIndex];

		[JsonIgnore]
		public bool HasVariantsInData => VariantsCountInData > 1;

		/// <summary>
		/// Counts the supports of the current build, or 0 when there is no build or supports list;
		/// HasVariantsInData needs more than one.
		/// </summary>
		[JsonIgnore]
		public int VariantsCountInData => CurrentBuildData?.Supports?.Count ?? 0;

		/// <summary>
		/// Needs a current build with a Main ship, otherwise it throws.
		/// </summary>
		[JsonIgnore]
		public string Blueprint => CurrentBuildData.Main.Blueprint;

		public OpponentData GetOpponentData()
		{
			return new OpponentData
			{
				PlayerName = playerName,
				Ship = CurrentBuildData
			};
		}
	}

	#region Заглушки

	public class SlotData_old
	{
		public string main;
		public string support;
		public int mods;
		public bool canSell;
		public string playerName;
		
		public bool IsTrial;

		/// <summary>
		/// Builds a single-support build from the old fields. The mod mask is applied only when the
		/// main ship parsed, since an empty main string yields null.
		/// </summary>
		public OpponentData ConvertToShipBuildData()
		{
			var shipBuildData = new ShipBuildData
			{
				Main = ConvertShip(main),
				Supports = new List<ShipData> {ConvertShip(support)}
			};
			if(shipBuildData.Main != null)
			{
				shipBuildData.Main.ModMask = mods;
			}
			return new OpponentData
			{
				Ship = shipBuildData,
				PlayerName = playerName
			};
		}

		/// <summary>
		/// Returns null for an empty string. "cells" holds a JSON array of strings, each itself a
		/// JSON object with x and y; cells without a "module" key are dropped. modMask and version
		/// fall back to 0 and null, while "blueprint" must be present or the indexer throws.
		/// </summary>
		ShipData ConvertShip(string dataString)
		{
			if(string.IsNullOrEmpty(dataString))
				return null;
			Dictionary<string, object> data =
				CustomSerializer.Deserialize<Dictionary<string, object>>(dataString);
			List<CellData> cells = null;
			if(data.ContainsKey("cells"))
			{
				cells = new List<CellData>();
				List<string> cellList =
					((Newtonsoft.Json.Linq.JArray) data["cells"])
					.ToObject<List<string>>();
				for(int i = 0; i < cellList.Count; i++)
				{
					var cellData = CustomSerializer.Deserialize<Dictionary<string, object>>(cellList[i]);
					var x = Convert.ToInt32(cellData["x"]);
					var y = Convert.ToInt32(cellData["y"]);

					if(cellData.ContainsKey("module"))
					{
						var module = (string) cellData["module"];
						var cell = new CellData(x, y, module);
						cells.Add(cell);
					}
				}
			}
			int modMask;
			if(!data.TryGetValue("modMask", out modMask, 0))
			{
				modMask = 0;
			}

			string version;
			if(!data.TryGetValue("version", out version, null))
			{
				version = null;
			}

			return new ShipData((string) data["blueprint"], modMask, version, cells);
		}
	}
	#endregion
}
