/*
 * Serializable resource entry made of a type, an item id and a count, stored under one-letter JSON
 * keys.
 */
using Newtonsoft.Json;
using System;

namespace GameResources
{
	[Serializable]
	public class GameResource
	{
		[JsonProperty("t")]
		public GameResourceType GameResourceType;

		[JsonProperty("i")]
		public string ItemId;

		[JsonProperty("c")]
		public int Count;

		/// <summary>
		/// A null ItemId prints as empty text, because string concatenation treats null as empty.
		/// </summary>
		public override string ToString()
		{
			return $"{nameof(GameResourceType)} = {GameResourceType}, " +
				"ItemId = " + ItemId + ", " +
				$"{nameof(Count)} = {Count}";
		}
	}
}
