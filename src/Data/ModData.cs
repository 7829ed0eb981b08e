/*
 * Name and costs of one mod, readable both by Unity serialization and from the JSON keys name, hc
 * and sch.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Data
{
	[Serializable]
	public class ModData
	{
		/// <summary>
		/// Keeps Name non-null for new instances.
		/// </summary>
		public ModData()
		{
			Name = "";
		}

		public ModData(string name, int hardCost)
		{
			Name = name;
			HardCost = hardCost;
		}

		[FormerlySerializedAs("name")]
		[JsonProperty("name")]
		[SerializeField]
		public string Name;

		[FormerlySerializedAs("hardCost")]
		[JsonProperty("hc")]
		[SerializeField]
		public int HardCost;
        
		[JsonProperty("sch")]
		[SerializeField]
		public int SchemeCost;
	}
}
