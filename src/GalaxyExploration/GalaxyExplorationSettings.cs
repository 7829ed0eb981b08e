/*
 * Serializable configuration for galaxy exploration, covering slot limits, tiered slot pricing,
 * the coordinates catalogue, scanner energy limits and cost, required level and per-type display
 * settings. Most fields carry short JSON keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attributes;
using Newtonsoft.Json;
using UnityEngine;


namespace GalaxyExploration
{
	[System.Serializable]
	public class GalaxyExplorationSettings
	{
		[JsonProperty("freeSlots")]
		public int FreeSlotsCount;
		[Tooltip("Last cost coefficient will ignore slots count and will apply to all subsequent slots")]
		[ArrayItemName("SlotsCount", 0)]
		[JsonProperty("slotCost")]
		public List<GalacticCoordinatesSlotPurchaseSettings> SlotPurchaseSettings = new List<GalacticCoordinatesSlotPurchaseSettings>();
		/// <summary>
		/// The upper bound on PurchasedSlotsCount that CanSlotBePurchased checks.
		/// </summary>
		[JsonProperty("paidSlots")]
		public int PaidSlotsCount;
		[JsonProperty("coords")]
		public List<GalacticCoordinatesSettings> Coordinates = new List<GalacticCoordinatesSettings>();
		[JsonProperty("resVisSet")]
		public List<GameResourceVisualSettings> ResourcesVisualSettings;
		[JsonProperty("maxEnergy")]
		public int ScannerEnergyMaxCount;
		[JsonProperty("energyCost")]
		public int ScannerEnergyUnitCostInCelestium;
		[JsonProperty("requiredLevel")]
		public int RequiredLevel;
		[JsonProperty("urt")]
		public int EnergyUnitRestoreTime;

		/// <summary>
		/// This field has no JsonProperty, so Newtonsoft reads and writes it under its own field
		/// name.
		/// </summary>
		public List<GalaxyCoordinatesTypeSettings> CoordinatesTypeSettings = new List<GalaxyCoordinatesTypeSettings>();

		/// <summary>
		/// Throws ArgumentException for an unknown id. With duplicate ids, the first match wins.
		/// </summary>
		public GalacticCoordinatesSettings GetCoordinatesSettings(string id)
		{
			var result = Coordinates.FirstOrDefault(coordinates => coordinates.Id == id);

			if (result == null)
			{
				throw new ArgumentException($"Galaxy coordinates with id={id} not exist");
			}

			return result;
		}

		/// <summary>
		/// Unlike GetCoordinatesSettings, this returns null when the type has no entry, so callers
		/// must check the result.
		/// </summary>
		public GalaxyCoordinatesTypeSettings GetCoordinatesTypeSettings(GalacticCoordinatesType type)
		{
			return CoordinatesTypeSettings.FirstOrDefault(settings => settings.Type == type);
		}
	}
}
