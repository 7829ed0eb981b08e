/*
 * Extends the daily quest data with reward fields; nullable values stay null when the server omits
 * their key, unlike plain ints, which would read as 0.
 */
using Newtonsoft.Json;

namespace Server.Response
{
	public class GetDailyQuestRewardResponse : GetDailyQuestDataResponse
	{
		[JsonProperty("success")] public bool Success { get; private set; }
		[JsonProperty("hard")] public int? Hard { get; private set; }
		[JsonProperty("soft")] public int? Soft { get; private set; }
		[JsonProperty("level")] public long? Level { get; private set; }
		[JsonProperty("xp")] public long? Experience { get; private set; }
		[JsonProperty("deltaXp")] public long? DeltaExperience { get; private set; }
	}
}
