/*
 * Ad reward reply: ad data and the new hard total.
 */
using Advertisement;
using Newtonsoft.Json;

namespace Server.Response
{
	public class GrantAdRewardResponse : IResponse
	{
		[JsonProperty("d")] public readonly AdData Data;
		[JsonProperty("h")] public readonly int NewHard;
	}
}
