/*
 * Exchange state from the server: the next reset time ("r", -1 by default) and the set of pack
 * states ("p", never null after construction).
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Data.Purchases
{
	public class ExchangeData : Server.Response.IResponse
	{
		[JsonProperty("r")]
		public long NextResetTime { get; private set; }

		[JsonProperty("p")]
		public HashSet<ExchangePackData> Packs { get; private set; }

		public ExchangeData(long nextResetTime = -1, HashSet<ExchangePackData> packs = null)
		{
			NextResetTime = nextResetTime;
			Packs = packs ?? new HashSet<ExchangePackData>();
		}

		/// <summary>
		/// Looks up the pack by settings Id. When none matches, it returns a fresh
		/// ExchangePackData(settings.Id, 0) that is not added to Packs.
		/// </summary>
		public ExchangePackData GetPackData(ExchangePackSettings settings)
		{
			return Packs.FirstOrDefault(x => x.Id == settings.Id) ?? new ExchangePackData(settings.Id, 0);
		}
	}
}
