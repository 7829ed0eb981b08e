/*
 * List of ship trial entries under key "t".
 */
using System.Collections.Generic;
using Data.ShipTrial;
using Newtonsoft.Json;

namespace Server.Response
{
	public class ShipTrialDataResponse : IResponse
	{
		[JsonProperty("t")] public List<ShipTrialData> TrialData { get; private set; }
	}
}
