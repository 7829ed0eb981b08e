/*
 * Derives slot counts, energy state and slot prices from PlayerData and Settings. It also sends
 * server requests for scanning, deleting pending coordinates, buying slots and restoring energy.
 * None of its methods change local data directly.
 */
using System;
using Server;
using Server.Request;
using Data;
using Data.Purchases;
using Services;
using UnityEngine;
using System.Linq;

namespace GalaxyExploration
{
	public class GalaxyExplorationService
	{
		private readonly PlayerData _player;
		private readonly Settings _settings;
		private readonly TimeService _timeService;
		private readonly ServerManager _serverManager;

		public GalaxyExplorationService(PlayerData player, Settings settings, TimeService timeService, ServerManager serverManager)
		{
			_player = player;
			_settings = settings;
			_timeService = timeService;
			_serverManager = serverManager;
		}

		public int TotalSlotsCount
		{
			get { return _settings.GalaxyExploration.FreeSlotsCount + _player.GalaxyExplorationData.PurchasedSlotsCount; }
		}

		public int AvailableSlotsCount
		{
			// Clamped so that holding more coordinates than slots gives 0 instead of a negative
			// count.
			get { return Mathf.Max(TotalSlotsCount - _player.GalaxyExplorationData.Coordinates.Count, 0); }
		}

		public int GetSecondsToReset()
		{
			return _timeService.SecondsLeftTo(_player.GalaxyExplorationData.NextResetTime);
		}

		public GameObject GetGalaxyModel(GalacticCoordinatesSettings settings)
		{
			// Resources.Load returns null when no GameObject exists at that path.
			return Resources.Load<GameObject>("Galaxies/" + settings.IconId);
		}

		public bool IsEnergyFull()
		{
			return _player.GalaxyExplorationData.ScannerEnergy >= _settings.GalaxyExploration.ScannerEnergyMaxCount;
		}

		public void RestoreEnergy()
		{
			_serverManager.Send(new RestoreScannerEnergyRequest());
		}

		public int GetEnergyRestorePrice()
		{
			GalaxyExplorationData data = _player.GalaxyExplorationData;
			GalaxyExplorationSettings galaxyExplorationSettings = _settings.GalaxyExploration;

			// The price is missing energy times unit cost. For example, max 10, current 7 and cost
			// 5 gives 3 × 5 = 15; energy at or above max gives 0.
			var energyToRestore = Math.Max(galaxyExplorationSettings.ScannerEnergyMaxCount - data.ScannerEnergy, 0);
			return Math.Max(energyToRestore * galaxyExplorationSettings.ScannerEnergyUnitCostInCelestium, 0);
		}

		public void BuySlotAndKeepCoordinates(long id)
		{
			_serverManager.Send(new BuySlotAndKeepCoordinatesRequest(id));
		}

		/// <summary>
		/// Sends the same request type as BuySlotAndKeepCoordinates, but without an id.
		/// </summary>
		public void PurchaseGalaxyCoordinatesSlot()
		{
			_serverManager.Send(new BuySlotAndKeepCoordinatesRequest());
		}

		public void ScanCoordinates(long id, GalacticCoordinatesSettings settings)
		{
			_serverManager.Send(new ScanGalacticCoordinatesRequest(id, settings));
		}

		public void DeleteCoordinates(long id)
		{
			_serverManager.Send(new RemovePendingCoordinatesRequest(id));
		}

		public bool IsEnoughEnergyForScan(GalacticCoordinatesSettings settings)
		{
			return _player.GalaxyExplorationData.ScannerEnergy >= settings.ScanningCost;
		}

		public bool IsEnoughEnergyForScanAnyCoordinates()
		{
			// Looks up settings for every held entry in any state; GetCoordinatesSettings throws
			// if an entry's SettingsId is not configured.
			return _player.GalaxyExplorationData.Coordinates.Select(coordinatesData => _settings.GalaxyExploration.GetCoordinatesSettings(coordinatesData.SettingsId)).Any(IsEnoughEnergyForScan);
		}

		public bool CanSlotBePurchased()
		{
			return _player.GalaxyExplorationData.PurchasedSlotsCount < _settings.GalaxyExploration.PaidSlotsCount;
		}

		public Price CalculateSlotCost()
		{
			GalaxyExplorationSettings galaxyExplorationSettings = _settings.GalaxyExploration;

			// The 1-based number of the next paid slot.
			int totalSlotsNumberToBePurchased = _player.GalaxyExplorationData.PurchasedSlotsCount + 1;

			if (totalSlotsNumberToBePurchased <= 0)
			{
				throw new Exception($"Paid galaxy coordinates slot number ({totalSlotsNumberToBePurchased}) should be positive");
			}

			var slotPurchaseSettingsCollection = galaxyExplorationSettings.SlotPurchaseSettings;

			// When no tiers are configured, slots are free.
			if (slotPurchaseSettingsCollection.IsEmpty())
			{
				return Price.Free;
			}

			var purchaseSettings = slotPurchaseSettingsCollection.First();

			var slotsCount = 0;

			// Tiers are consumed in order, summing their SlotsCount and treating negatives as 0.
			// The first tier whose running sum reaches the slot number is chosen; if none does,
			// the last tier applies.
			foreach (var slotPurchaseSettings in slotPurchaseSettingsCollection)
			{
				purchaseSettings = slotPurchaseSettings;
				slotsCount += Math.Max(slotPurchaseSettings.SlotsCount, 0);
				if (totalSlotsNumberToBePurchased <= slotsCount)
				{
					break;
				}
			}

			// Price scales with the slot's position among all slots, free ones included. With
			// FreeSlotsCount 2 and 1 slot already bought, the next slot is number 2, so the
			// coefficient is 4. With tiers of 1 and 3 slots, the second tier is chosen (1 < 2 ≤
			// 4).
			var coefficient = Math.Max(galaxyExplorationSettings.FreeSlotsCount, 0) + totalSlotsNumberToBePurchased;

			// Negative coefficients count as 0, and only the first two Price arguments carry a
			// cost here.
			return new Price(
				Math.Max(purchaseSettings.CreditsCostCoefficient, 0) * coefficient,
				Math.Max(purchaseSettings.CelestiumCostCoefficient, 0) * coefficient,
				0, 0);
		}

		public bool IsAnySlotPurchased()
		{
			return _player.GalaxyExplorationData.PurchasedSlotsCount > 0;
		}
	}
}
