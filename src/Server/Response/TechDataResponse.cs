/*
 * Starts as an empty list, so it is non-null when the key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Server.Response
{
	public class TechDataResponse : IResponse
	{
		[JsonProperty("tech")] public List<string> Tech = new List<string>();
	}
}
