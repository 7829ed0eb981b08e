/*
 * Shows a sale's discount percentage by comparing the store's localized prices of the original and
 * override bundles. If the panel is inactive when a sale is set, the work is deferred to OnEnable,
 * because Unity cannot start coroutines on inactive objects. Until the biller is initialized, a
 * loading indicator replaces the text and the coroutine polls every frame.
 */
using System;
using System.Collections;
using Data.Purchases;
using Extensions;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Shop
{
    public class SalePercentsPanel : MonoBehaviour
    {
        [SerializeField]
        private Text _salePercents;
        [SerializeField]
        private GameObject _loading;

        [Inject]
        private Biller _biller;
        [Inject]
        private Localizer _localizer;

        private PurchaseOnSaleSettings _purchaseOnSaleSettings;

        private bool _setPriceOnEnable;

        private void Awake()
        {
            // Placeholder text shown until a price is computed.
            _salePercents.text = "N/A";
        }

        private void OnEnable()
        {
            if (!_setPriceOnEnable)
                return;

            SetPurchaseOnSale(_purchaseOnSaleSettings);
            // The flag is cleared after the call. SetPurchaseOnSale now sees the object as active,
            // so it starts the coroutine instead of deferring again.
            _setPriceOnEnable = false;
        }

        public void SetPurchaseOnSale(PurchaseOnSaleSettings purchaseOnSale)
        {
            _purchaseOnSaleSettings = purchaseOnSale;
            if (!gameObject.activeInHierarchy)
            {
                _setPriceOnEnable = true;
                return;
            }

            // A null sale is stored but draws nothing, so the previous text stays.
            if (purchaseOnSale == null)
                return;

            StartCoroutine(SetPriceCoroutine(purchaseOnSale));
        }

        private IEnumerator SetPriceCoroutine(PurchaseOnSaleSettings purchaseOnSale)
        {
            if (_biller.IsInitialized())
            {
                _salePercents.enabled = true;
                _loading.SetActiveSafe(false);
            }
            else
            {
                _salePercents.enabled = false;
                _loading.SetActiveSafe(true);

                while (!_biller.IsInitialized())
                    yield return null;

                _loading.SetActiveSafe(false);
                _salePercents.enabled = true;
            }

            var originPrice = _biller.GetLocalizedPrice(purchaseOnSale.OriginalBundleId);
            var overridePrice = _biller.GetLocalizedPrice(purchaseOnSale.OverrideBundleId);
            // The percentage is rounded away from zero and made positive. For example, an original
            // price of 10 and an override of 7.5 give (1 - 0.75) * 100 = 25.
            _salePercents.text = _localizer.Convert("%SALE_VALUE%", Math.Abs(Math.Round((1 - overridePrice / originPrice) * 100, MidpointRounding.AwayFromZero)), 0);
        }
    }
}
