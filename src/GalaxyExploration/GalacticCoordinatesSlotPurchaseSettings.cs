/*
 * One pricing tier for paid slots. CalculateSlotCost walks these tiers in order by SlotsCount and
 * scales the chosen tier's coefficients by the slot's position.
 */
using Newtonsoft.Json;
using UnityEngine.Serialization;

namespace GalaxyExploration
{
	[System.Serializable]
	public class GalacticCoordinatesSlotPurchaseSettings
	{
		[FormerlySerializedAs("SlotsCountAtSpecifiedPricePerSlot")]
		[JsonProperty("c")]
		public int SlotsCount;
		[JsonProperty("sc")]
		public int CreditsCostCoefficient;
		[JsonProperty("hc")]
		public int CelestiumCostCoefficient;
	}
}
