/*
 * Adds boosters data and an upgraded flag on top of modules data and the four currency keys
 * inherited from the base classes.
 */
using Data.Boosters;
using Newtonsoft.Json;

namespace Server.Response
{
	public class UpgradeModuleParameterResponse : UpgradeModuleResponse
	{
		[JsonProperty("bd")] public BoostersData BoostersData { get; private set; }
		[JsonProperty("u")] public bool ParameterUpgraded { get; private set; }
	}
}
