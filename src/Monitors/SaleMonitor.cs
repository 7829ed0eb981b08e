/*
 * Tracks timed sales from the purchases service and shows a sale popup in the player menu. After a
 * config is applied, the service is asked to update its sales. Its SalesUpdated list then starts
 * one timer per sale id not seen before. Each timer waits until the sale's end, computed as start
 * plus available time minus server time. It then stops its entry and asks the service to update
 * again. On each player-menu load after the first-time flow, the first available sale is shown
 * unless its id matches the sale last shown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Purchases;
using Events;
using Purchases;
using UI.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Monitors
{
    public class SaleMonitor : MonoBehaviour
    {
        [Inject]
        private readonly PurchasesService _purchasesService;

        [Inject]
        private readonly PlayerData _playerData;

        [Inject]
        private readonly FirstTimeFlow _firstTimeFlow;
        
        [Inject]
        private readonly PopupManager _popupManager;
        
        /// <summary>
        /// Keyed by sale id. Entries are never removed, so each id gets at most one timer while
        /// this component lives.
        /// </summary>
        private readonly Dictionary<string, IEnumerator> _saleCoroutines = new Dictionary<string, IEnumerator>();

        /// <summary>
        /// Kept only in memory, so the same sale can be shown again after this component is
        /// recreated.
        /// </summary>
        private string _lastShownSaleId;

        private void Awake()
        {
            _purchasesService.SalesUpdated += OnSalesUpdated;
            SceneManager.sceneLoaded += OnSceneLoaded;
            EventManager.Attach<ConfigApplied>(OnConfigApplied);
        }

        private void OnDestroy()
        {
            _purchasesService.SalesUpdated -= OnSalesUpdated;
            SceneManager.sceneLoaded -= OnSceneLoaded;
            EventManager.Detach<ConfigApplied>(OnConfigApplied);
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            if (!SceneUtils.IsPlayerMenu(scene) || !_firstTimeFlow.IsCompleted())
            {
                return;
            }

            SaleSettings saleSettings =
                _purchasesService.GetAvailableSales().FirstOrDefault();
            // Prevents showing the same sale on every menu load. A different first sale replaces
            // the remembered id.
            if (saleSettings == null || _lastShownSaleId == saleSettings.Id)
            {
                return;
            }
            _popupManager.ShowSalePopup(saleSettings);
            _lastShownSaleId = saleSettings.Id;
        }

        private void OnConfigApplied(ConfigApplied args)
        {
            _purchasesService.UpdateSales();
        }

        private void OnSalesUpdated(List<SaleSettings> availableSales)
        {
            // Filtering by known ids, plus the guard in StartSale, means a repeated id in the list
            // starts only one timer.
            foreach (SaleSettings saleSettings in availableSales.Where(x => !_saleCoroutines.Keys.Contains(x.Id)))
            {
                StartSale(saleSettings);
            }
        }

        private void StartSale(SaleSettings saleSettings)
        {
            if (_saleCoroutines.ContainsKey(saleSettings.Id))
            {
                return;
            }

            IEnumerator coroutine = SaleCoroutine(saleSettings);
            _saleCoroutines.Add(saleSettings.Id, coroutine);
            StartCoroutine(coroutine);
        }

        private void StopSale(SaleSettings saleSettings)
        {
            // A sale that was never started is ignored.
            if (!_saleCoroutines.ContainsKey(saleSettings.Id))
            {
                return;
            }

            StopCoroutine(_saleCoroutines[saleSettings.Id]);
        }

        private IEnumerator SaleCoroutine(SaleSettings settings)
        {
            // Example: start 1000, available 600, server time 1300 gives 1000 + 600 − 1300 = 300
            // seconds of real-time wait.
            yield return new WaitForSecondsRealtime(settings.TimeOfStart + settings.AvailableTime -
                                                    _playerData.ServerTime);

            StopSale(settings);

            // Asks the service for an updated sales list, in the same way as after a config is
            // applied.
            _purchasesService.UpdateSales();
        }
    }
}
