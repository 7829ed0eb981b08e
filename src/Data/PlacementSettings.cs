/*
 * Placement rules read from JSON under short keys. They limit a placement by count, ship or ship
 * class, player level, days in game and money spent, and can carry conversion filters and attached
 * product ids.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data
{
	[Serializable]
	public class PlacementSettings
	{
		[JsonProperty("id")]
		public string Id;
		[JsonProperty("maxCount")]
		public int MaxCount;
		/// <summary>
		/// NullValueHandling.Ignore leaves a null Ship out when writing and keeps the default when
		/// the JSON value is null.
		/// </summary>
		[JsonProperty("ship", NullValueHandling = NullValueHandling.Ignore)]
		public string Ship = null;
		[JsonProperty("shipCategory")]
		public ShipClass ShipCategory = ShipClass.None;
		[JsonProperty("mnl")]
		public int MinLevel;
		[JsonProperty("mnd")]
		public int MinDays;
		[JsonProperty("mxd")]
		public int MaxDays;
		[JsonProperty("mns")]
		public float MinSpentMoney;
		[JsonProperty("mxs")]
		public float MaxSpentMoney;
		[JsonProperty("cf", NullValueHandling = NullValueHandling.Ignore)]
		public ConversionFilters ConversionFilters = new ConversionFilters();
		[JsonProperty("attachedProducts", NullValueHandling = NullValueHandling.Ignore)]
		public List<string> AttachedProducts = new List<string>();

		/// <summary>
		/// MemberwiseClone is shallow. The copy shares the same ConversionFilters object and
		/// AttachedProducts list as the source, so changing either one through the clone also
		/// changes the source.
		/// </summary>
		public PlacementSettings Clone()
		{
			return MemberwiseClone() as PlacementSettings;
		}
	}
}
