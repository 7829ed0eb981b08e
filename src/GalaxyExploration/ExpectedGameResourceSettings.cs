/*
 * Serializable settings combining a type, a flag, resource ranges and unknown-resource entries,
 * stored under one-letter JSON keys.
 */
using System;
using Newtonsoft.Json;
using GameResources;
using System.Collections.Generic;

namespace GalaxyExploration
{
	[Serializable]
	public class ExpectedGameResourceSettings
	{
		[JsonProperty("t")]
		public ExpectedType Type;

		[JsonProperty("o")]
        public bool OneOf;

		/// <summary>
		/// Both lists start empty, so they stay usable when the JSON omits their keys.
		/// </summary>
		[JsonProperty("r")]
		public List<GameResourceRange> Resources = new List<GameResourceRange>();

		[JsonProperty("u")]
		public List<UnknownResourceSettings> UnknownResources = new List<UnknownResourceSettings>();
	}
}
