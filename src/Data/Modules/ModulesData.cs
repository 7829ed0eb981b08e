/*
 * Response payload carrying the player's module list under JSON key "ms", starting out empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Server.Response;

namespace Data.Modules
{
	[System.Serializable]
	public class ModulesData : IResponse
	{
		[JsonProperty("ms")]
		public List<ModuleData> Modules = new List<ModuleData>();
	}
}
