/*
 * Free-for-all timer and list of ship ids.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Server.Response
{
	public class GetFFADataResponse : IResponse
	{
		[JsonProperty("t")] public long FFATimer { get; private set; }
		[JsonProperty("s")] public List<string> Ships { get; private set; }
	}
}
