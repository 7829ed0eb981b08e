/*
 * Not an IResponse, so BaseRequest<T> cannot take it as T; carries success and campaign data.
 */
using Campaign.Data;
using Newtonsoft.Json;

namespace Server.Response
{
	public class CompleteCampaignMissionResponse
	{
		[JsonProperty("success")] public bool IsSuccess { get; set; }
		[JsonProperty("campaign")] public CampaignData CampaignData { get; set; }
	}
}
