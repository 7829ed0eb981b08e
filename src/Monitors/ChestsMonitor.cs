/*
 * Schedules re-checks of chest availability for two chest services, the purchases service and the
 * free offers service. At Start both services check their chests. Then, for every chest each
 * service reports as not restored or not expired, a real-time timer is started that calls that
 * service's CheckAvailableChests when the chest's time runs out. A chest-opened notification from
 * either service, or a bundle purchase event, stops every running timer and rebuilds them all from
 * the services' current state. The handlers are attached in Awake and detached in OnDestroy.
 */
using System.Collections;
using Data;
using Events;
using Purchases;
using Services;
using UnityEngine;
using Zenject;

namespace Monitors
{
    public class ChestsMonitor : MonoBehaviour
    {
        [Inject]
        private PurchasesService _purchasesService;
        
        [Inject]
        private FreeOffers.FreeOffersService _freeOffersService;

        private void Awake()
        {
            EventManager.Attach<BundlePurchaseEvent>(OnPurchase);
            _purchasesService.ChestOpened += OnChestStateChanged;
            _freeOffersService.ChestOpened += OnChestStateChanged;
        }

        private void Start()
        {
            CheckAvailableItems();
        }

        private void OnDestroy()
        {
            EventManager.Detach<BundlePurchaseEvent>(OnPurchase);
            _purchasesService.ChestOpened -= OnChestStateChanged;
            _freeOffersService.ChestOpened -= OnChestStateChanged;
        }

        private void OnChestStateChanged(string s)
        {
            RefreshChestsChecking();
        }

        /// <summary>
        /// Only the purchases service is asked to re-check after a purchase, but timers for both
        /// services are rebuilt.
        /// </summary>
        private void OnPurchase(BundlePurchaseEvent bundlePurchaseEvent)
        {
            _purchasesService.CheckAvailableChests();
            RefreshChestsChecking();
        }

        private void CheckAvailableItems()
        {
            _purchasesService.CheckAvailableChests();
            _freeOffersService.CheckAvailableChests();
            RefreshChestsChecking();
        }

        private void RefreshChestsChecking()
        {
            // Clears the timers from earlier calls so they don't pile up on each refresh. The cost
            // is that both services' timers are rebuilt even when only one changed.
            StopAllCoroutines();
            RefreshChestsChecking(_purchasesService);
            RefreshChestsChecking(_freeOffersService);
        }

        private void RefreshChestsChecking(AbstractChestsService abstractChestsService)
        {
            foreach (ChestData chestData in abstractChestsService.GetNotRestoredChests())
            {
                // The returned value is passed straight to WaitForSecondsRealtime, so it is read
                // as seconds of unscaled time.
                long timeLeft = abstractChestsService.TimeLeftForChestRestoration(chestData);
                StartCoroutine(DelayedCheckAvailableChests(timeLeft, abstractChestsService));
            }

            // A chest that is both not restored and not expired gets two timers, one for each
            // deadline.
            foreach (ChestData chestData in abstractChestsService.GetNotExpiredChests())
            {
                long timeLeft = abstractChestsService.TimeLeftForChestExpiration(chestData);
                StartCoroutine(DelayedCheckAvailableChests(timeLeft, abstractChestsService));
            }
        }

        private IEnumerator DelayedCheckAvailableChests(long timeLeft, AbstractChestsService abstractChestsService)
        {
            yield return new WaitForSecondsRealtime(timeLeft);
            // Only the check runs here; scheduling is rebuilt later only when a chest-opened or
            // purchase event arrives.
            abstractChestsService.CheckAvailableChests();
        }
    }
}
