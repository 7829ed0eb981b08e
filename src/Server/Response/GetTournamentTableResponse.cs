/*
 * Not an IResponse, so BaseRequest<T> cannot take it as T; tournament end time and tables.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Server.Response
{
	public class GetTournamentTableResponse
	{
		[JsonProperty("et")] public int TournamentEndTime { get; set; }
		[JsonProperty("tt")] public List<Tournament.TournamentTable> TournamentTable { get; set; }
	}
}
