/*
 * Shows a chest-available marker once the first-time flow is completed and some chest source has
 * something to offer. Awake subscribes to special offer, purchase, free offer, free bundle and
 * flow state notifications, each of which just calls Refresh, and OnDestroy removes the same set.
 * Refresh hides the object while the flow is incomplete. Otherwise the object is active if the
 * free bundle is unlocked, if the restoration of the first non-expired special-offer chest has
 * expired, or if either the purchase or free offers service lists any available chests.
 */
using Data.SpecialOffer;
using Events;
using FreeOffers;
using Purchases;
using SpecialOffers;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Zenject;

namespace UI.Icons
{
    public class ChestsAvailableIcon : MonoBehaviour
    {
        [Inject]
        private PurchasesService _purchasesService;

        [Inject]
        private FreeOffersService _freeOffersService;

        [Inject]
        private SpecialOfferService _specialOfferService;

        private void Awake()
        {
            // The subscriptions live from Awake to OnDestroy, so they keep firing after Refresh
            // deactivates the object and can reactivate it.
            _specialOfferService.SpecialOffersUpdated += OnSpecialOffersUpdated;
            _purchasesService.ChestsAvailable += OnChestsAvailable;
            _purchasesService.ChestOpened += OnChestOpened;
            _freeOffersService.ChestsAvailable += OnChestsAvailable;
            _freeOffersService.ChestOpened += OnChestOpened;
            EventManager.Attach<FreeBundleAvailableEvent>(OnFreeBundleAvailable);
            FirstTimeFlow.Instance.StateChanged += OnFlowStateChanged;
        }

        private void Start()
        {
            Refresh();
        }

        private void OnDestroy()
        {
            _specialOfferService.SpecialOffersUpdated -= OnSpecialOffersUpdated;
            _purchasesService.ChestsAvailable -= OnChestsAvailable;
            _purchasesService.ChestOpened -= OnChestOpened;
            _freeOffersService.ChestsAvailable -= OnChestsAvailable;
            _freeOffersService.ChestOpened -= OnChestOpened;
            EventManager.Detach<FreeBundleAvailableEvent>(OnFreeBundleAvailable);
            FirstTimeFlow.Instance.StateChanged -= OnFlowStateChanged;
        }

        private void OnFlowStateChanged(FlowState state)
        {
            Refresh();
        }

        private void OnFreeBundleAvailable(FreeBundleAvailableEvent freeBundleAvailableEvent)
        {
            Refresh();
        }

        private void OnChestOpened(string str)
        {
            Refresh();
        }

        private void OnChestsAvailable(List<string> list)
        {
            Refresh();
        }

        private void OnSpecialOffersUpdated()
        {
            Refresh();
        }

        private void Refresh()
        {
            bool tutorialCompleted = FirstTimeFlow.Instance.IsCompleted();
            gameObject.SetActive(tutorialCompleted);

            if (!tutorialCompleted)
            {
                return;
            }

            StarterPackData chest = _specialOfferService.GetFirstNotExpiredChest();
            bool expired = _specialOfferService.IsChestRestorationExpired(chest);

            bool active;
            // The || operands are evaluated left to right and stop at the first true one, so the
            // chest lists are fetched only when the bundle is locked and restoration has not
            // expired.
            bool chestAvailable =
                Monitors.FreeBundleMonitor.FreeBundleLocked == false ||
                expired ||
                _purchasesService.GetAvailableChests().Count > 0 ||
                _freeOffersService.GetAvailableChests().Count > 0;

            if (chestAvailable)
            {
                active = true;
            }
            else
            {
                active = false;
            }

            gameObject.SetActive(active);
        }
    }
}
