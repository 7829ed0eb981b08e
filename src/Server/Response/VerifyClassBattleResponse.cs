/*
 * Not an IResponse; win streak count and reward flag plus a loosely typed resource map.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Server.Response
{
	public class VerifyClassBattleResponse
	{
		[JsonProperty("wc")] public readonly long WinStreakCount;
		[JsonProperty("wr")] public readonly bool WinStreakReward;
		[JsonProperty("res")] public readonly Dictionary<string, object> ResourceMap;
	}
}
