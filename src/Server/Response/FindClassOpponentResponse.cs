/*
 * Matchmaking reply: rating, opponent, soft and hard totals as longs, and class battle data; these
 * longs differ from CurrencyResponse's ints.
 */
using Data.Matchmaking;
using Newtonsoft.Json;

namespace Server.Response
{
	public class FindClassOpponentResponse : IResponse
	{
		[JsonProperty("r")] public int Rating { get; private set; }
		[JsonProperty("o")] public OpponentData Opponent { get; private set; }
		[JsonProperty("s")] public long NewSoft { get; private set; }
		[JsonProperty("h")] public long NewHard { get; private set; }
		[JsonProperty("cd")] public ClassBattleData ClassBattleData { get; private set; }
	}
}
