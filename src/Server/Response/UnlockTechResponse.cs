/*
 * New soft and hard totals and the unlocked tech id.
 */
using Newtonsoft.Json;

namespace Server.Response
{
	public class UnlockTechResponse : IResponse
	{
		[JsonProperty("s")] public int NewSoftValue { get; set; }
		[JsonProperty("h")] public int NewHardValue { get; set; }
		[JsonProperty("t")] public string Tech { get; set; }
	}
}
