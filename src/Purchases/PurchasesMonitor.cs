/*
 * Turns bundle purchase events into popups while this object is alive. It subscribes in Awake and
 * unsubscribes in OnDestroy, so it reacts only between those two calls. Successes show either the
 * reward popup or a plain OK message, depending on the verification flags. Failures show a generic
 * error unless the user cancelled or the failure may be out of sync.
 */
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Purchases
{
    public class PurchasesMonitor : MonoBehaviour
    {
        [Inject] private readonly PopupManager _popupManager;
        [Inject] private Biller _biller;

        private void Awake()
        {
            EventManager.Attach<BundlePurchaseEvent>(OnBundlePurchased);
            EventManager.Attach<BundlePurchaseFailedEvent>(OnBundlePurchaseFailed);
        }

        private void OnDestroy()
        {
            EventManager.Detach<BundlePurchaseEvent>(OnBundlePurchased);
            EventManager.Detach<BundlePurchaseFailedEvent>(OnBundlePurchaseFailed);
        }

        private void OnBundlePurchased(BundlePurchaseEvent eventData)
        {
            // A first-time verification that grants only items or chests shows nothing here, and
            // the non-consumable branch is not reached for it.
            if (eventData.FirstTimeVerification)
            {
                if (eventData.Reward.ContainsAnyCurrency())
                {
                    _popupManager.ShowBundlePurchasePopup(eventData.Reward);
                }
            }
            else if (_biller.IsNonConsumable(eventData.BundleId))
            {
                // The second flag decides whether a repeated verification of a non-consumable is
                // reported as a fresh success or as already owned.
                string message = eventData.NonConsumableFirstTimeVerification ? "%PURCHASE_SUCCESS%" : "%ALREADY_PURCHASED%";
                _popupManager.ShowOkPopup(string.Empty, message, "OK");
            }

        }
        
        private void OnBundlePurchaseFailed(BundlePurchaseFailedEvent eventData)
        {
            // A user cancel or a possibly stale sync state ends silently, so only real failures
            // reach the player.
            if (eventData.IsCanceledByUser() || eventData.IsPotentialOutOfSync())
                return;

            _popupManager.ShowOkPopup("%PURCHASE_FAILED_TITLE%", "%PURCHASE_FAILED_MESSAGE%", "OK");
        }
    }
}
