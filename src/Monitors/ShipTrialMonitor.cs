/*
 * Watches game events to end or extend trial ships. When a shipyard slot is activated that holds a
 * trial ship whose durability has run out, it either offers a purchase or cancels the trial. A
 * successful trial bundle purchase gives the ship to the current slot, and a failed purchase
 * closes the loading popup. Level changes refresh trial data unless a login or logout is in
 * progress. The slot listener is dropped after the first expired trial is handled and re-attached
 * on each scene load.
 */
using Data;
using Data.ShipTrial;
using Events;
using Services;
using SpecialOffers;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;

using Zenject;

namespace Monitors
{
	public class ShipTrialMonitor : MonoBehaviour
	{
		[Inject]
		readonly SpecialOfferService _specialOfferService;
		[Inject]
		readonly ShipTrialService _shipTrialService;
		[Inject]
		readonly ServerManager _serverManager;
		[Inject]
		readonly PopupManager _popupManager;
		[Inject]
		readonly PlayerData _playerData;
		[Inject]
		readonly Shipyard _shipyard;

		#region Life cycle
		void Awake()
		{
			EventManager.Attach<ShipyardSlotActivated>(OnSlotActivated);
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		void Start()
		{
			_playerData.PlayerLevelChanged += OnPlayerLevelChanged;
			
			EventManager.Attach<BundlePurchaseEvent>(OnBundlePurchased);
			EventManager.Attach<BundlePurchaseFailedEvent>(OnBundlePurchaseFailed);
		}

		void OnDestroy()
		{
			_playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
			
			EventManager.Detach<BundlePurchaseEvent>(OnBundlePurchased);
			EventManager.Detach<BundlePurchaseFailedEvent>(OnBundlePurchaseFailed);
			EventManager.Detach<ShipyardSlotActivated>(OnSlotActivated);
			SceneManager.sceneLoaded -= OnSceneLoaded;
		}
		#endregion

		void OnPlayerLevelChanged()
		{
			if (_serverManager.IsLoginInProgress || _serverManager.IsLogoutInProgress)
			{
				return;
			}
			
			_shipTrialService.UpdateData();
		}
		
		void OnSlotActivated(ShipyardSlotActivated e)
		{
			var slot = e.Slot;
			var slotData = _shipyard.GetSlotData(slot);
			var ship = ShipyardUI.Instance.GetShip(slot);

			// A slot counts as a trial only when both the saved slot data and the ship shown in
			// the shipyard UI say so. Missing slot data or a missing ship means it is not a trial.
			var isTrialShip = slotData != null && slotData.IsTrial;
			isTrialShip = isTrialShip && ship != null && ship.IsTrial;
			
			if (isTrialShip && _shipyard.GetDurability(slot) <= 0)
			{
				// Detaching here stops later activations from prompting again until OnSceneLoaded
				// attaches the listener again.
				EventManager.Detach<ShipyardSlotActivated>(OnSlotActivated);
				var shipTrialId = _shipTrialService.GetAvailableSlotTrial(slot);
				// If no trial offer is left for the slot, the trial is cancelled at once without a
				// popup.
				if (string.IsNullOrEmpty(shipTrialId))
				{
					RestoreCallback(slot);
					return;
				}
				
				// Choosing yes leads on to a purchase popup for the trial; choosing no cancels the
				// trial for this slot.
				_popupManager.ShowYesNoPopup(
					"%TRIAL_ENDED_POPUP_TITLE%",
					"%TRIAL_ENDED_POPUP_MESSAGE%",
					"%TRIAL_ENDED_POPUP_BUY%",
					"%TRIAL_ENDED_POPUP_CANCEL%",
					() => BuyCallback(shipTrialId, slot),
					() => RestoreCallback(slot));
			}
		}

		void RestoreCallback(int slot)
		{
			_shipTrialService.CancelShipTrial(slot);
		}
		
		/// <summary>
		/// Shows the special offer for the trial id when one exists, and otherwise the plain trial
		/// purchase popup. Dismissing either one cancels the trial for the slot.
		/// </summary>
		void BuyCallback(string shipTrialId, int slot)
		{
			var specialOfferSettings = _specialOfferService.GetSpecialOffer(shipTrialId);
			if (specialOfferSettings != null)
			{
				_popupManager.ShowSpecialOfferPopup(specialOfferSettings, null, () => RestoreCallback(slot));
			}
			else
			{
				_popupManager.ShowBuyTrialShipPopup(shipTrialId, () => RestoreCallback(slot));
			}
		}

		void OnBundlePurchased(BundlePurchaseEvent eventData)
		{
			// Bundles that are not ship trials are ignored. For a trial bundle, the ship goes to
			// the slot currently selected in the shipyard UI, through a coroutine run on this
			// object.
			var shipTrialSettings = _shipTrialService.GetSettings(eventData.BundleId);
			if (shipTrialSettings == null)
			{
				return;
			}
			
			var slotIndex = ShipyardUI.Instance.CurrentSlotIndex;
			StartCoroutine(_shipTrialService.OnTrialShipObtained(shipTrialSettings, slotIndex));
		}

		void OnBundlePurchaseFailed(BundlePurchaseFailedEvent eventData)
		{
			// Only failures for trial bundles or special-offer bundles are handled here; any other
			// failure returns untouched.
			if (_shipTrialService.GetSettings(eventData.BundleId) == null
				&& _specialOfferService.GetSpecialOfferSettingsForBundle(eventData.BundleId) == null)
			{
				return;
			}

			_popupManager.HideLoadPopup();
			// Unless the failure may mean the client is out of sync, the game changes to the
			// player menu scene through the door transition.
			if (!eventData.IsPotentialOutOfSync())
			{
				Doors.Instance.CloseAndChangeScene(SceneName.PlayerMenu);
			}
		}
		
		void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
		{
			// Detaching first keeps the handler from being attached twice if it is still attached
			// from earlier.
			EventManager.Detach<ShipyardSlotActivated>(OnSlotActivated);
			EventManager.Attach<ShipyardSlotActivated>(OnSlotActivated);
		}
	}
}
