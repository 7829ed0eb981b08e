/*
 * Module configuration read from JSON under short keys. Each module has a base cost, a grid size
 * and a tech-tree position. It also has a list of per-level upgrade costs in soft, hard and
 * gold-chip currency, and a dictionary of parameter settings keyed by int. Both collections start
 * empty, so a module with no "ul" or "ps" data still has non-null collections.
 */
using System;
using System.Collections.Generic;
using Data.Modules;
using Newtonsoft.Json;

namespace Data
{
	[Serializable]
	public class ModuleSettings
	{
		/// <summary>
		/// Lowest level a module can have.
		/// </summary>
		public const int MinModuleLevel = 1;

		[Serializable]
		public class ModuleUpgradeSettings : SettingsForModuleLevel
		{
			[JsonProperty("sc")]
			public long UpgradeSoftCost;

			[JsonProperty("hc")]
			public long UpgradeHardCost;

			[JsonProperty("cc")]
			public long UpgradeGoldChipsCost;
		}

		[JsonProperty("name")]
		public string name;

		/// <summary>
		/// Visible, Modification and ModDescription have no JsonProperty, so Newtonsoft.Json binds
		/// them under their own property names.
		/// </summary>
		public ModuleVisibility Visible { get; set; }
		
		[JsonProperty("rl")]
		public int RequiredLevel;

		[JsonProperty("i")]
		public int IndexInTechTree;

		[JsonProperty("t")]
		public int Type;

		[JsonProperty("c")]
		public int Category;

		[JsonProperty("w")]
		public int Width;

		[JsonProperty("h")]
		public int Height;

		[JsonProperty("cst")]
		public int SoftCost;

		[JsonProperty("hcst")]
		public int HardCost;

		public string Modification { get; set; }

		public string ModDescription { get; set; }

		[JsonProperty("ul")]
		public List<ModuleUpgradeSettings> UpgradeSettingsList = new List<ModuleUpgradeSettings>();

		[JsonProperty("ps")]
		public readonly Dictionary<int, ModuleParameterSettings> Parameters = new Dictionary<int, ModuleParameterSettings>();
	}
}
