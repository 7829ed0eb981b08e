/*
 * New soft, hard, chips and gold chips totals. UpgradeModuleResponse derives from it, so these
 * keys are reserved there.
 */
using Newtonsoft.Json;

namespace Server.Response
{
	public class CurrencyResponse : IResponse
	{
		[JsonProperty("s")] public int NewSoftValue { get; private set; }
		[JsonProperty("h")] public int NewHardValue { get; private set; }
		[JsonProperty("c")] public int NewChipsValue { get; private set; }
		[JsonProperty("g")] public int NewGoldChipsValue { get; private set; }
	}
}
