/*
 * Not an IResponse, so BaseRequest<T> cannot take it as T; holds hash, file and sales strings.
 */
using Newtonsoft.Json;

namespace Server.Response
{
	public class GetConfigResponse
	{
		[JsonProperty("hash")] public string Hash { get; private set; }
		[JsonProperty("file")] public string File { get; private set; }
		[JsonProperty("sales")] public string Sales { get; private set; }
	}
}
