/*
 * Pairs a visual id with a game resource type and rarity, as listed in
 * GalaxyExplorationSettings.ResourcesVisualSettings.
 */
using GameResources;
using Newtonsoft.Json;

namespace GalaxyExploration
{
	[System.Serializable]
	public class GameResourceVisualSettings
	{
		[JsonProperty("id")]
		public string Id;
		[JsonProperty("st")]
		public GameResourceType GameResourceType;
		[JsonProperty("rt")]
		public RareType RareType;
	}
}
