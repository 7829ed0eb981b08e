/*
 * Keeps the player's ship trials in PlayerData and drives trying, buying and cancelling trial
 * ships. Server replies come back through the SetTrialData overloads, which store the list,
 * refresh each trial's local time and raise ShipTrialsUpdated, so listeners see consistent data.
 * Try and cancel show a loading popup and send a request; buying goes through the biller after
 * recording the shipyard's current slot. Durability comes from trial settings first and special
 * offer settings second.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.ShipTrial;
using Server;
using Server.Request;
using Serializer;

namespace Services
{
	public class ShipTrialService
	{
		/// <summary>
		/// Starts with an empty handler, so raising it with no subscribers does not throw.
		/// </summary>
		public event System.Action ShipTrialsUpdated = () => { };

		private readonly ServerManager _serverManager;
		private readonly Settings _settings;
		private readonly ITimeService _timeService;
		private readonly PlayerData _playerData;
		private readonly IBiller _biller;
		private readonly AdvertisingManager _advertisingManager;
		private readonly UI.Popup.PopupManager _popupManager;

		public ShipTrialService(ServerManager serverManager, Settings settings, ITimeService timeService, PlayerData playerData, IBiller biller, AdvertisingManager advertisingManager, UI.Popup.PopupManager popupManager)
		{
			_serverManager = serverManager;
			_settings = settings;
			_timeService = timeService;
			_playerData = playerData;
			_biller = biller;
			_advertisingManager = advertisingManager;
			_popupManager = popupManager;
		}

		private void SetLocalEndTime()
		{
			foreach (ShipTrialData data in _playerData.ShipTrials)
			{
				// Each trial recomputes its local time from the time service; run after every data
				// replacement.
				data.UpdateLocalTime(_timeService);
			}
		}

		public string GetAvailableSlotTrial(int slot)
		{
			// First trial in the slot whose state is not NotAvailable; null when none matches.
			ShipTrialData trial = _playerData.ShipTrials.FirstOrDefault(x => x.ShipSlot == slot && x.State != ShipTrialState.NotAvailable);
			return trial == null ? null : trial.Id;
		}

		public ShipTrialData GetAvailableToTry()
		{
			List<ShipTrialData> shipTrials = _playerData.ShipTrials;
			// A buyable trial wins: while any exists, nothing is offered to try.
			if (shipTrials.Any(x => x.IsAvailableToBuy(_timeService)))
			{
				return null;
			}

			return shipTrials.FirstOrDefault(x => x.IsAvailableToTry(_timeService));
		}

		public ShipTrialData GetAvailableToBuy()
		{
			return _playerData.ShipTrials.FirstOrDefault(x => x.IsAvailableToBuy(_timeService));
		}

		public void TryShip(string trialId)
		{
			_popupManager.ShowLoadPopup();
			// The slot comes from the shipyard UI at call time, not from the trial.
			_serverManager.Send(new TryShipRequest(trialId, NonPersistentSingleton<UI.ShipyardUI>.Instance.CurrentSlotIndex));
		}

		public void BuyShip(string trialId)
		{
			_popupManager.ShowLoadPopup();
			UI.ShipyardUI shipyard = NonPersistentSingleton<UI.ShipyardUI>.Instance;
			// BuyIntoSlot is set before the purchase starts.
			shipyard.BuyIntoSlot = shipyard.CurrentSlotIndex;
			_biller.BuyItem(trialId);
		}

		public void CancelShipTrial(int slot)
		{
			// With no trial in Trial state in that slot, a null id is sent along with the slot.
			ShipTrialData trial = _playerData.ShipTrials.FirstOrDefault(x => x.ShipSlot == slot && x.State == ShipTrialState.Trial);

			_popupManager.ShowLoadPopup();
			_serverManager.Send(new CancelShipTrialRequest(trial?.Id, slot));
		}

		public void UpdateData()
		{
			_serverManager.Send(new GetShipTrialDataRequest());
		}

		public int GetTotalDurability(string shipTrial)
		{
			// Example: an id found in ShipTrials returns its Durability; otherwise a special offer
			// with that id gives its reward's TrialDurability; neither gives 0.
			var shipTrialSettings = _settings.ShipTrials.FirstOrDefault(x => x.Id == shipTrial);
			if (shipTrialSettings != null)
			{
				return shipTrialSettings.Durability;
			}
			return _settings.SpecialOffers.GetSpecialOffer(shipTrial)?.Reward.TrialDurability ?? 0;
		}

		public void ShowCancelTrialPopup(int currentSlot)
		{
			_popupManager.ShowYesNoPopup("%TRIAL_ENDED_POPUP_CANCEL%", string.Empty, "%YES%", "%NO%", () => CancelShipTrial(currentSlot));
		}

		public ShipTrialSettings GetSettings(string id)
		{
			return _settings.ShipTrials.FirstOrDefault(x => x.Id == id);
		}

		public IEnumerator OnTrialShipObtained(ShipTrialSettings settings, int slot)
		{
			// Coroutine: checks the doors once per frame and only afterwards looks up the ship, so
			// it waits as long as the doors stay closed.
			_serverManager.LoadShips();
			while (!UI.Doors.Instance.IsOpen)
			{
				yield return null;
			}

			Ship ship = NonPersistentSingleton<UI.ShipyardUI>.Instance.GetShip(slot);

			// The ad placement shows only when a ship is in the slot and lacks some mods.
			if (ship != null && !ship.HasAllMods())
			{
				_advertisingManager.ShowPlacement(settings.PlacementId);
			}
		}

		public void SetTrialData(List<ShipTrialData> data)
		{
			// Replaces the list rather than merging into it.
			_playerData.ShipTrials = data;
			SetLocalEndTime();
			ShipTrialsUpdated();
		}

		public void SetTrialData(string serializedTrials)
		{
			// The string overload only deserializes and passes on to the list overload.
			List<ShipTrialData> data = CustomSerializer.Deserialize<List<ShipTrialData>>(serializedTrials);
			SetTrialData(data);
		}

		public void SetTrialData(IDictionary<string, string> data)
		{
			// Throws KeyNotFoundException when "shipTrialData" is missing.
			SetTrialData(data["shipTrialData"]);
		}

		public bool IsTrialAvailable(SpecialOffers.SpecialOffer offer)
		{
			// Needs a positive trial durability and no trial whose id equals the bundle id; with
			// no trials at all, All returns true.
			return offer.Settings.Reward.TrialDurability > 0 && _playerData.ShipTrials.All(t => t.Id != offer.BundleId);
		}
	}
}
