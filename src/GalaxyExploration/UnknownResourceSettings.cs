/*
 * Serializable description of an unknown resource: a Unity color, a name and a count range.
 */
using System;
using UnityEngine;
using GameResources;
using Newtonsoft.Json;

namespace GalaxyExploration
{
	[Serializable]
	public class UnknownResourceSettings
	{
		[JsonProperty("c")]
		public Color Color;

		[JsonProperty("n")]
		public string Name;

		[JsonProperty("r")]
		public CountRange Range;
	}
}
