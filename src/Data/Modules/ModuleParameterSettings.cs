/*
 * A parameter's base value and its upgrade settings, read from JSON keys "ov" and "us".
 */
using Newtonsoft.Json;

namespace Data.Modules
{
	[System.Serializable]
	public class ModuleParameterSettings
	{
		public const int MinParameterLevel = 0;

		[JsonProperty("ov")]
		public float OriginalValue;

		[JsonProperty("us")]
		public UpgradeSettings Upgrade;
	}
}
