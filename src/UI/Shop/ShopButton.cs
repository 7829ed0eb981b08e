/*
 * Drives one shop product button. It resolves purchase settings by bundle id, then on each refresh
 * decides visibility and shows the rate, price, hard amount, first-purchase bonus and sale info,
 * using an active sale's bundles where one exists. Refreshes happen on SetBundle and whenever the
 * purchase service reports updated sales. A click buys through the biller, locks the button and
 * shows a load popup until the matching purchase or failure event arrives. Each button allows only
 * one purchase in flight, tracked by _bundleIdInProgress.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Purchases;
using Events;
using JetBrains.Annotations;
using ModestTree;
using Purchases;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI.Shop
{
    [RequireComponent(typeof(Button))]
    public class ShopButton : MonoBehaviour
    {
        [SerializeField]
        private Image _productImage;
        [SerializeField]
        private Transform _effectRoot;
        [SerializeField]
        private RatePanel _ratePanel;
        [SerializeField]
        private Text _softOnFirstPurchase;
        [SerializeField]
        private GameObject _onFirstPurchasePanel;
        [SerializeField]
        private Text _hard;
        [SerializeField]
        private PricePanel _price;
        [SerializeField]
        private SaleInfoController _saleInfo;
        /// <summary>
        /// This id is applied in Start when it is not empty, replacing any bundle set before Start
        /// ran.
        /// </summary>
        [SerializeField]
        private string _defaultBundleId = "com.talrinix.game.free.spaceshipbattles.usd1";

        [Inject]
        private PlayerData _playerData;
        [Inject]
        private Settings _settings;
        [Inject]
        private PurchasesService _purchasesService;
        [Inject]
        private Biller _biller;
        [Inject]
        private PopupManager _popupManager;

        private PurchaseSettings _purchaseSettings;
        private Button _button;
        /// <summary>
        /// Non-null while a purchase started by this button awaits its result event; further clicks
        /// are ignored until then.
        /// </summary>
        private string _bundleIdInProgress;

        private void Awake()
        {
            // Handlers are attached in Awake and removed in OnDestroy, not tied to enable state.
            // Refresh can deactivate this object, and it must still hear sales updates to
            // reappear.
            EventManager.Attach<BundlePurchaseEvent>(OnBundlePurchased);
            EventManager.Attach<BundlePurchaseFailedEvent>(OnBundlePurchaseFailed);
            _purchasesService.SalesUpdated += OnSalesUpdated;

            _button = GetComponent<Button>();
        }

        private void Start()
        {
            if (!_defaultBundleId.IsEmpty())
                SetBundle(_defaultBundleId);
        }

        private void OnDestroy()
        {
            EventManager.Detach<BundlePurchaseEvent>(OnBundlePurchased);
            EventManager.Detach<BundlePurchaseFailedEvent>(OnBundlePurchaseFailed);
            _purchasesService.SalesUpdated -= OnSalesUpdated;
        }

        public void SetBundle(string bundleId)
        {
            // The first settings entry with a matching id is used. For an unknown id, the previous
            // display is left untouched.
            _purchaseSettings = _settings.Purchases.FirstOrDefault(x => x.BundleId == bundleId);
            if (_purchaseSettings == null)
                return;

            Refresh();
        }

        public void SetEffect(Transform effect)
        {
            if (effect == null)
                return;

            effect.SetParent(_effectRoot);
        }

        public void SetProductImage(Sprite sprite, float scale)
        {
            _productImage.sprite = sprite;
            _productImage.transform.localScale = new Vector3(scale, scale, 1);
        }

        private void OnSalesUpdated(List<SaleSettings> obj)
        {
            Refresh();
        }

        private void Refresh()
        {
            var purchaseOnSale = _purchasesService.GetAvailableSaleForPurchase(_purchaseSettings.BundleId);
            // Visibility starts from the settings' own show rule for the player's conversion data.
            if (_purchaseSettings != null)
                gameObject.SetActive(_purchaseSettings.NeedToShow(_playerData.ConversionData));

            if (purchaseOnSale != null)
            {
                // A sale whose override id is "hide_purchase" hides the button and stops the
                // refresh. Any other sale makes the button visible, overriding the show rule
                // above.
                gameObject.SetActive(purchaseOnSale.OverrideBundleId != "hide_purchase");
                if (purchaseOnSale.OverrideBundleId == "hide_purchase")
                    return;
            }

            if (_ratePanel != null)
                _ratePanel.SetRateType(purchaseOnSale != null ?
                    purchaseOnSale.RateType : _purchaseSettings.RateType);

            // While on sale, the price panel shows the original bundle's price.
            _price.SetBundle(purchaseOnSale != null ?
                purchaseOnSale.OriginalBundleId : _purchaseSettings.BundleId);

            // While on sale, the hard amount comes from the override bundle's settings; First
            // throws if no settings have that id.
            var hard = purchaseOnSale != null ?
                    _settings.Purchases.First(x => x.BundleId == purchaseOnSale.OverrideBundleId).Hard : _purchaseSettings.Hard;
            _hard.text = $"{hard}";

            if (_onFirstPurchasePanel != null)
            {
                // The first-purchase bonus is shown only to non-premium players while no sales are
                // available at all.
                _onFirstPurchasePanel.SetActive(!_playerData.IsPremium && _purchasesService.GetAvailableSales().Count == 0);
                if(!_playerData.IsPremium)
                    _softOnFirstPurchase.text = StringUtil.DotFormat(_purchaseSettings.CreditsOnFirst);
            }

            ShowSaleInfo();
        }

        [UsedImplicitly]
        public void OnButton() 
        {
            var purchaseOnSale = _purchasesService.GetAvailableSaleForPurchase(_purchaseSettings.BundleId);
            // While on sale, the override bundle is bought instead of the plain one.
            BuyPackage(purchaseOnSale != null ? purchaseOnSale.OverrideBundleId : _purchaseSettings.BundleId);
        }

        private void BuyPackage(string id)
        {
            // Clicks are ignored during a pending purchase and for empty ids.
            if (_bundleIdInProgress != null || string.IsNullOrEmpty(id))
                return;

            _bundleIdInProgress = id;
            _button.interactable = false;

            _popupManager.ShowLoadPopup();
            _biller.BuyItem(id);
        }

        private void OnBundlePurchased(BundlePurchaseEvent eventData)
        {
            // This runs for every bundle purchase, including ones started elsewhere, so the
            // first-purchase panel follows premium status.
            if (_onFirstPurchasePanel != null)
                _onFirstPurchasePanel.SetActive(!_playerData.IsPremium);

            // Only the event for the bundle this button started unlocks it; events for other
            // bundles are ignored.
            if (_bundleIdInProgress == null || eventData.BundleId != _bundleIdInProgress)
                return;

            _bundleIdInProgress = null;
            _popupManager.HideLoadPopup();
            _button.interactable = true;
        }

        private void OnBundlePurchaseFailed(BundlePurchaseFailedEvent eventData)
        {
            if (_bundleIdInProgress == null || eventData.BundleId != _bundleIdInProgress)
                return;

            // A failure unlocks the button exactly as a success does, so the player can retry.
            _bundleIdInProgress = null;
            _popupManager.HideLoadPopup();
            _button.interactable = true;
        }

        private void ShowSaleInfo()
        {
            if (_saleInfo == null)
                return;

            // Takes the first available sale that has an entry for this button's bundle. If none
            // exists, null is passed on to SetTexts.
            var sale = _purchasesService.GetAvailableSales().FirstOrDefault(x =>
                x.PurchasesOnSale.Exists(p => p.OriginalBundleId == _purchaseSettings.BundleId));

            _saleInfo.SetTexts(_purchaseSettings, sale);
        }
    }
}
