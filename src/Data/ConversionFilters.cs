/*
 * Filters a player by attribution data. Any match in an Except list rejects the player; otherwise
 * empty include lists accept everyone, and non-empty ones need at least one match.
 */
using System;
using System.Collections.Generic;
using Tracking;
using Newtonsoft.Json;

namespace Data
{
	[Serializable]
	public class ConversionFilters
	{
		[JsonProperty("trf", NullValueHandling = NullValueHandling.Ignore)]
		public List<string> Traffic = new List<string>();
		[JsonProperty("ms", NullValueHandling = NullValueHandling.Ignore)]
		public List<string> MediaSource = new List<string>();
		[JsonProperty("cmp", NullValueHandling = NullValueHandling.Ignore)]
		public List<string> Campaign = new List<string>();
		[JsonProperty("etr", NullValueHandling = NullValueHandling.Ignore)]
		public List<string> ExceptTraffic = new List<string>();
		[JsonProperty("ems", NullValueHandling = NullValueHandling.Ignore)]
		public List<string> ExceptMediaSource = new List<string>();
		[JsonProperty("ecm", NullValueHandling = NullValueHandling.Ignore)]
		public List<string> ExceptCampaign = new List<string>();

		/// <summary>
		/// Example: Campaign holds X, the other include lists and all Except lists are empty. Data
		/// with Campaign Y fails all three include checks and returns false, while Campaign X
		/// returns true.
		/// </summary>
		public bool Check(ConversionData data)
		{
			if (data == null) data = ConversionData.Empty;

			if (CheckList(ExceptTraffic, data.Status) || CheckList(ExceptMediaSource, data.MediaSource) || CheckList(ExceptCampaign, data.Campaign))
			{
				return false;
			}

			if (Traffic.IsEmpty() && MediaSource.IsEmpty() && Campaign.IsEmpty())
			{
				return true;
			}

			return CheckList(Traffic, data.Status) || CheckList(MediaSource, data.MediaSource) || CheckList(Campaign, data.Campaign);
		}

		private static bool CheckList(ICollection<string> list, string checkString)
		{
			// Exact, case-sensitive string match.
			return list.Contains(checkString);
		}
	}
}
