/*
 * Shows the first available sale's value in a localized template, and runs that setup again when
 * the locale changes. A button closes the popup and opens the shop.
 */
using System.Linq;
using Data.Purchases;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class SalePopup : Popup
    {
        [SerializeField] private Text _valueText;
        [SerializeField] private GameObject _disableOnZeroSaleValue;

        [Inject] private readonly Settings _settings;
        [Inject] private readonly Localizer _localizer;
        [Inject] private readonly PopupManager _popupManager;
        [Inject] private readonly Purchases.PurchasesService _purchasesService;

        private string _initialValueText;

        private void Awake()
        {
            // The text set in the inspector is kept as the localization template, because
            // _valueText is overwritten with the converted result.
            _initialValueText = _valueText.text;
            // The handler is attached in Awake and detached in OnDestroy, so it lasts for the
            // object's lifetime.
            EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocaleChanged);
        }

        private void OnDestroy()
        {
            EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocaleChanged);
        }

        private void Start()
        {
            // If there is no sale, nothing on the popup changes.
            var sale = _purchasesService.GetAvailableSales().FirstOrDefault();
            if (sale == null)
            {
                return;
            }

            // A SaleValue string of "0" hides the marked object and leaves the value text as it
            // is.
            _disableOnZeroSaleValue.SetActive(sale.SaleValue != "0");
            if (sale.SaleValue != "0")
            {
                _valueText.text = _localizer.Convert(_initialValueText, sale.SaleValue);
            }
        }

        private void OnLocaleChanged(Localizer.LocalizeTextsEvent e)
        {
            // Start is run again to rebuild the text from _initialValueText in the new locale.
            Start();
        }
        
        [UsedImplicitly]
        public void OpenShop()
        {
            Close();
            _popupManager.ShowShop();
        }
    }
}
