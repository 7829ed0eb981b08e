/*
 * Builds the shop's horizontal list at Start. It adds one injected ShopButton per configured
 * bundle graphic, an exchange button when exchange is allowed, and a sell-schemes button shown
 * only when there are schemes to sell. It then reorders chosen children so the panel's original
 * last child, the sale button, ends up last. Sale and scheme listeners are attached in Awake and
 * removed in OnDestroy. Every sale update or bundle purchase refreshes the sale panel and removes
 * the ads-remover bundle for premium players.
 */
using UI.Buttons;
using UI.Shop;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Purchases;
using SpecialOffers;
using Data.Purchases;


namespace UI.Popup
{
    public class ShopPopup : Popup
    {
        [System.Serializable]
        public class BandleGraphic
        {
            /// <summary>
            /// BundleId goes to the created button. Picture and Scale go together to
            /// SetProductImage.
            /// </summary>
            public string BundleId = "com.talrinix.game.free.spaceshipbattles.";
            public Sprite Picture;
            public Transform Effect;
            public float Scale = 1f;
        }

        [SerializeField] List<BandleGraphic> _bundleGraphics;
        [SerializeField] SalePanel _salePanel;
        [SerializeField] ScrollRect _scrollRect;
        [SerializeField] GameObject _adsRemoverBundle;
        [SerializeField] Transform _shopButtonsPanel;
        [SerializeField] ShopButton _shopButtonPrefab;
        [SerializeField] List<Transform> _moveToEndOfList;
        [SerializeField] OpenExchangeButton _openExchangeButton;
        [SerializeField] OpenSellSchemesButton _openSellSchemesButton;

        [Inject] readonly PurchasesService _purchasesService;
        [Inject] readonly ExchangeService _exchangeService;
        [Inject] readonly SchemeService _schemeService;
        [Inject] readonly IInstantiator _instantiator;
        [Inject] readonly PopupManager _popupManager;
        [Inject] readonly Data.PlayerData _playerData;
        [Inject] readonly Biller _biller;

        /// <summary>
        /// Read only in Start, so it must be set before the popup's first frame to choose the
        /// scroll end.
        /// </summary>
        public bool FlagScroll;

        OpenSellSchemesButton _schemesButton;

        void Awake()
        {
            _purchasesService.SalesUpdated += OnSalesUpdated;
            EventManager.Attach<BundlePurchaseEvent>(OnBundlePurchased);
            _playerData.ShipSchemesDataChanged += OnShipSchemesDataChanged;
        }

        private void Start()
        {
            // Проверяем, если FlagScroll == true, устанавливаем горизонтальный скролбар в правое положение
            if (FlagScroll)
            {
                // Normalized position 1 is the right end of the horizontal scroll and 0 the left.
                // Both tween over 0.7 seconds.
                _scrollRect.DOHorizontalNormalizedPos(1, 0.7f).Play();
            }
            else
            {
                _scrollRect.DOHorizontalNormalizedPos(0f, 0.7f).Play();
            }

            // Captured before any buttons are added, so this is the last child from the prefab,
            // later forced to the very end.
            var saleButton = _shopButtonsPanel.GetChild(_shopButtonsPanel.childCount - 1);

            foreach (var graphic in _bundleGraphics)
            {
                // Created through the injector so each button receives its dependencies. Parenting
                // with false keeps its local layout values.
                var button = _instantiator.InstantiatePrefabForComponent<ShopButton>(_shopButtonPrefab);
                button.SetBundle(graphic.BundleId);

                var effect = Instantiate(graphic.Effect);
                button.SetEffect(effect);

                button.SetProductImage(graphic.Picture, graphic.Scale);

                button.transform.SetParent(_shopButtonsPanel, false);
            }

            if (_exchangeService.IsExchangeAllowed)
            {
                _instantiator.InstantiatePrefab(_openExchangeButton, _shopButtonsPanel);
            }

            // Stored because OnShipSchemesDataChanged toggles this instance whenever scheme data
            // changes.
            _schemesButton = _instantiator.Instantiate<OpenSellSchemesButton>(_openSellSchemesButton, _shopButtonsPanel);
            OnShipSchemesDataChanged(_playerData.ShipSchemes);

            // Listed items are moved to the end in list order, and the sale button is moved after
            // them, so it ends up last.
            foreach (var item in _moveToEndOfList)
            {
                item.SetAsLastSibling();
            }
            saleButton.SetAsLastSibling();

            RefreshSale();
        }

        private void OnDestroy()
        {
            _purchasesService.SalesUpdated -= OnSalesUpdated;
            EventManager.Detach<BundlePurchaseEvent>(OnBundlePurchased);
            _playerData.ShipSchemesDataChanged -= OnShipSchemesDataChanged;
        }

        public override void Close()
        {
            // The manager is notified before the base close runs.
            _popupManager.ShopClosed();
            base.Close();
        }

        public override void OnEscapePressed()
        {
            // Escape is ignored while a purchase transaction is in progress, so the shop stays
            // open during it.
            if (_biller.PurchaseTransactionExists)
            {
                return;
            }
            base.OnEscapePressed();
        }

        void OnBundlePurchased(BundlePurchaseEvent obj)
        {
            RefreshSale();
        }

        void OnSalesUpdated(List<SaleSettings> obj)
        {
            RefreshSale();
        }

        private void RefreshSale()
        {
            // The panel gets the first available sale, or the default value when none are
            // available.
            var sales = _purchasesService.GetAvailableSales();

            if (_playerData.IsPremium)
            {
                Object.Destroy(_adsRemoverBundle);
            }

            _salePanel.SetSale(sales.FirstOrDefault());
        }

        void OnShipSchemesDataChanged(ShipSchemesData obj)
        {
            // The event argument is ignored, and visibility is recomputed from the scheme service.
            _schemesButton.gameObject.SetActive(_schemeService.IsThereSchemesToSell());
        }
    }
}
