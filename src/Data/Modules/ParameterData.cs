/*
 * A parameter type and its level, stored as "i" and "l".
 */
using Newtonsoft.Json;

namespace Data.Modules
{
	[System.Serializable]
	public class ParameterData
	{
		[JsonProperty("i")]
		public ModuleParameterType ParameterTypeId;

		[JsonProperty("l")]
		public int Level;
	}
}
