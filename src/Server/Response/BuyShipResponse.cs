/*
 * Not an IResponse, so BaseRequest<T> cannot take it as T.
 */
using Newtonsoft.Json;

namespace Server.Response
{
	public class BuyShipResponse
	{
		[JsonProperty("s")]
		public int NewSoftValue { get; private set; }
		[JsonProperty("h")]
		public int NewHardValue { get; private set; }
	}
}
