/*
 * Keeps special-offer data refreshed while the player menu is in use. After the PlayerMenu scene
 * becomes active, it subscribes to player-level and offer events. Three coroutine timers, for the
 * soonest available offer, the obtained chest's duration and the chest's restoration, each wait in
 * real time until their deadline and then ask the service to refresh from the server. Each refresh
 * raises SpecialOffersUpdated, which restarts the timers. When the first available offer has not
 * been shown, it also waits until no popup is open, the menu is active and the doors are open,
 * then shows the popup. Each timer's handle is kept so it is stopped before being restarted.
 */
using System;
using System.Collections;
using Data;
using Data.SpecialOffer;
using DG.Tweening;
using Server;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Object = UnityEngine.Object;

namespace SpecialOffers
{
    public class SpecialOfferMonitor : MonoBehaviour
    {
        [Inject] private SpecialOfferService _specialOfferService;
        [Inject] private PlayerData _playerData;
        [Inject] private ServerManager _serverManager;
        [Inject] private AdvertisingManager _advertisingManager;
        [Inject] private Settings _settings;
        [Inject] private PopupManager _popupManager;

        private IEnumerator _availableSpecialOfferTimer;
        private IEnumerator _chestDurationTimer;
        private IEnumerator _chestRestorationTimer;

        private IEnumerator Start()
        {
            // Subscriptions start only once the menu scene is active; events raised before that
            // are not handled here.
            yield return new WaitUntil(() => SceneManager.GetActiveScene().name == SceneName.PlayerMenu.ToString());

            _playerData.PlayerLevelChanged += OnPlayerLevelChanged;
            _specialOfferService.SpecialOfferObtained += OnSpecialOfferObtained;
            _specialOfferService.SpecialOffersUpdated += OnSpecialOfferUpdated;
            CheckAvailableSpecialOffers();
        }

        private void OnDestroy()
        {
            // Removing handlers that Start never added, when this is destroyed before the menu
            // loads, has no effect.
            _playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
            _specialOfferService.SpecialOfferObtained -= OnSpecialOfferObtained;
            _specialOfferService.SpecialOffersUpdated -= OnSpecialOfferUpdated;
        }

        private void OnSpecialOfferUpdated()
        {
            // Chest timers are restarted first, then the available-offer timer, before deciding on
            // the popup.
            CheckObtainedSpecialOffers();
            CheckAvailableSpecialOffers();
            
            var specialOffer = _specialOfferService.GetFirstAvailableSpecialOffer(false);
            // The service clears this flag only when a refresh yields a new first available offer;
            // the popup shown with autoShow sets it back.
            if (specialOffer != null && !_specialOfferService.NewSpecialOfferShown)
                StartCoroutine(ShowSpecialOfferPopup(specialOffer));
        }

        private void OnSpecialOfferObtained(string specialOfferId)
        {
            // The obtained offer is no longer available, so its timer is stopped;
            // CheckAvailableSpecialOffers restarts one only if another offer remains.
            StopAvailableSpecialOfferTimer();
            CheckAvailableSpecialOffers();
            
            var specialOfferSettings = _settings.SpecialOffers.GetSpecialOffer(specialOfferId);
            // An ad placement is shown only when the offer's settings name one.
            if (!string.IsNullOrEmpty(specialOfferSettings.PlacementId))
                _advertisingManager.ShowPlacement(specialOfferSettings.PlacementId);
        }

        private void OnPlayerLevelChanged()
        {
            // A level change during login or logout does not trigger a refresh.
            if (_serverManager.IsLoginInProgress || _serverManager.IsLogoutInProgress)
                return;

            _specialOfferService.UpdateSpecialOffersData();
        }

        private void CheckObtainedSpecialOffers()
        {
            var starterPackData = _specialOfferService.GetFirstNotExpiredChest();
            // With no unexpired obtained chest, the existing chest timers are left running as they
            // are.
            if (starterPackData == null)
                return;

            StopChestDurationTimer();
            StartChestDurationTimer(starterPackData);

            // The restoration timer is only handled when a chest with a running duration exists,
            // because its query is a stricter form of the one above.
            var chestOnRestorationData = _specialOfferService.GetFirstChestOnRestoration();
            if (chestOnRestorationData == null)
                return;

            StopChestRestorationTimer();
            StartChestRestorationTimer(chestOnRestorationData);
        }

        private void CheckAvailableSpecialOffers()
        {
            var specialOffer = _specialOfferService.GetFirstAvailableSpecialOffer();
            // With no available offer, any running offer timer is left alone.
            if (specialOffer == null)
                return;

            StopAvailableSpecialOfferTimer();
            StartAvailableSpecialOfferTimer(specialOffer);
        }

        private void StartChestRestorationTimer(StarterPackData starterPackData)
        {
            // The enumerator is kept so StopChestRestorationTimer can stop this exact coroutine.
            _chestRestorationTimer = ChestRestorationTimer(starterPackData);
            StartCoroutine(_chestRestorationTimer);
        }

        private void StopChestRestorationTimer()
        {
            if (_chestRestorationTimer == null)
                return;

            StopCoroutine(_chestRestorationTimer);
            _chestRestorationTimer = null;
        }
        
        private void StartChestDurationTimer(StarterPackData starterPackData)
        {
            _chestDurationTimer = ChestDurationTimer(starterPackData);
            StartCoroutine(_chestDurationTimer);
        }

        private void StopChestDurationTimer()
        {
            if (_chestDurationTimer == null)
                return;

            StopCoroutine(_chestDurationTimer);
            _chestDurationTimer = null;
        }
        
        private void StartAvailableSpecialOfferTimer(SpecialOffer specialOffer)
        {
            _availableSpecialOfferTimer = SpecialOfferTimer(specialOffer);
            StartCoroutine(_availableSpecialOfferTimer);
        }

        private void StopAvailableSpecialOfferTimer()
        {
            if (_availableSpecialOfferTimer == null)
                return;

            StopCoroutine(_availableSpecialOfferTimer);
            _availableSpecialOfferTimer = null;
        }

        private IEnumerator ChestRestorationTimer(StarterPackData starterPackData)
        {
            // Deadlines are absolute realtime values, so the wait is the deadline minus the
            // current realtime; a deadline already passed ends the wait at once.
            yield return new WaitForSecondsRealtime(starterPackData.ChestRestorationExpiredTime - Time.realtimeSinceStartup);

            _specialOfferService.UpdateSpecialOffersData();
        }

        private IEnumerator ChestDurationTimer(StarterPackData starterPackData)
        {
            yield return new WaitForSecondsRealtime(starterPackData.ChestExpiredTime - Time.realtimeSinceStartup);

            _specialOfferService.UpdateSpecialOffersData();
        }

        private IEnumerator SpecialOfferTimer(SpecialOffer specialOffer)
        {
            yield return new WaitForSecondsRealtime(specialOffer.GetTimeLeft());

            _specialOfferService.UpdateSpecialOffersData();
        }
        
        private IEnumerator ShowSpecialOfferPopup(SpecialOffer specialOffer)
        {
            // Checks once per frame until the popup can be shown without overlapping another popup
            // or leaving the menu.
            while (_popupManager.IsAnyPopupOpened() || !SceneUtils.IsPlayerMenu() || !BehaviourSingleton<Doors>.Instance.IsOpen)
                yield return null;
            
            _specialOfferService.ShowPopup(specialOffer, true, true);
        }
    }
}
