/*
 * Keeps the set of available referred ships current by asking the purchases service to re-check
 * it. It re-checks once in Start and again after each bundle purchase, player level change or
 * taken ship. All three subscriptions are made in Awake and removed in OnDestroy, so the handlers
 * stop with the object.
 */
using UnityEngine;
using Zenject;

namespace Purchases
{
    public class ReferredShipsMonitor : MonoBehaviour
    {
        [Inject] private Data.PlayerData _playerData;
        [Inject] private PurchasesService _purchasesService;
        
        private void Awake()
        {
            EventManager.Attach<BundlePurchaseEvent>(OnPurchase);
            _playerData.PlayerLevelChanged += OnPlayerLevelChanged;
            _purchasesService.ReferredShipTaken += OnReferredShipTaken;
        }

        private void Start()
        {
            CheckAvailableShips();
        }

        private void OnDestroy()
        {
            EventManager.Detach<BundlePurchaseEvent>(OnPurchase);
            _playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
            _purchasesService.ReferredShipTaken -= OnReferredShipTaken;
        }

        private void OnPurchase(BundlePurchaseEvent bundlePurchaseEvent)
        {
            CheckAvailableShips();
        }

        private void OnReferredShipTaken(string s)
        {
            CheckAvailableShips();
        }
        
        private void OnPlayerLevelChanged()
        {
            CheckAvailableShips();
        }

        private void CheckAvailableShips()
        {
            // The service raises its availability event with the resulting ids, so listeners of
            // that event see every re-check.
            _purchasesService.CheckAvailableReferredShips();
        }
    }
}
