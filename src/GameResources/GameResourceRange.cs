/*
 * Serializable pairing of a resource type and item id with a count range.
 */
using Newtonsoft.Json;
using System;

namespace GameResources
{
	[Serializable]
	public class GameResourceRange
	{
		/// <summary>
		/// Include makes the type get written even when it holds the enum's default value.
		/// </summary>
		[JsonProperty("t", DefaultValueHandling = DefaultValueHandling.Include)]
		public GameResourceType GameResourceType;

		[JsonProperty("i")]
		public string ItemId;

		[JsonProperty("r")]
		public CountRange Range;
	}
}
