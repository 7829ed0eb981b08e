/*
 * One module's saved state: its id, its level and per-parameter levels, with JSON keys "i", "l"
 * and "ps".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data.Modules
{
	[System.Serializable]
	public class ModuleData
	{
		[JsonProperty("i")]
		public string ModuleId;

		[JsonProperty("l")]
		public int Level;

		[JsonProperty("ps")]
		public List<ParameterData> Parameters = new List<ParameterData>();

		/// <summary>
		/// A new module starts at ModuleSettings.MinModuleLevel instead of 0.
		/// </summary>
		public ModuleData()
		{
			Level = ModuleSettings.MinModuleLevel;
		}
	}
}
