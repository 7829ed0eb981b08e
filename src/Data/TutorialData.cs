/*
 * Server response listing completed tutorial ids and resource packs. JsonProperty lets
 * Newtonsoft.Json use the private setters.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data
{
	[Serializable]
	public class TutorialData : Server.Response.IResponse
	{
		[JsonProperty("completedTutorials")]
		public List<string> CompletedTutorials { get; private set; } = new List<string>();

		[JsonProperty("resourcePacks")]
		public List<string> ResourcePacks { get; private set; } = new List<string>();
	}
}
