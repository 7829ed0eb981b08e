/*
 * Not an IResponse, so BaseRequest<T> cannot take it as T.
 */
using Newtonsoft.Json;

namespace Server.Response
{
	public class PurchaseFFAShipResponse
	{
		[JsonProperty("s")]
		public int NewSoftValue { get; set; }

		[JsonProperty("h")]
		public int NewHardValue { get; set; }
	}
}
