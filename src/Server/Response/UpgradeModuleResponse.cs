/*
 * Currency totals inherited from CurrencyResponse plus modules data under "md".
 */
using Data.Modules;
using Newtonsoft.Json;

namespace Server.Response
{
	public class UpgradeModuleResponse : CurrencyResponse
	{
		[JsonProperty("md")] public ModulesData ModulesData { get; private set; }
	}
}
