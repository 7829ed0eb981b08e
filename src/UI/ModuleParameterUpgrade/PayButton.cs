/*
 * Button that shows a price split across four currencies and, on click, checks the player's
 * balances before running PayAction. Configure builds the Price and fills the cost panels. Pay
 * reports any shortfall in gold chips, chips or hard currency through the hints panel and stops
 * there. A soft-currency shortfall instead goes to an exchange popup whose answer comes back to
 * Spend; with no shortfall, PayAction runs. PayAction is called without a null check, so it must
 * be set before the button can be clicked.
 */
using System;
using Data;
using Data.Purchases;
using ModestTree;
using UI.Popup;
using UI.Buttons;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.ModuleParameterUpgrade
{
    [RequireComponent(typeof(EnhancedButton))]
    public class PayButton : MonoBehaviour
    {
        public struct Configuration
        {
            public CostPanel.Configuration Soft;
            public CostPanel.Configuration Hard;
            public CostPanel.Configuration Chips;
            public CostPanel.Configuration GoldChips;
        }

        [SerializeField]
        private GameObject _pricesRoot;
        [SerializeField]
        private BuildHelper _hintsPanel;
        [SerializeField]
        private CostPanel _goldChips;
        [SerializeField]
        private CostPanel _chips;
        [SerializeField]
        private CostPanel _soft;
        [SerializeField]
        private CostPanel _hard;

        [Inject]
        private PopupManager _popupManager;
        [Inject]
        private Localizer _localizer;
        [Inject]
        private PlayerData _playerData;
        [Inject]
        private ExchangeService _exchangeService;

        private Price _price;

        public Action PayAction
        {
            get;
            set;
        }

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(Pay);
        }

        private void OnEnable()
        {
            // The price display follows the button's enabled state: shown on enable and hidden on
            // disable.
            _pricesRoot.SetActive(true);
        }

        private void OnDisable()
        {
            _pricesRoot.SetActive(false);
        }
        
        public void Configure(Configuration configuration)
        {
            _price = new Price(configuration.Soft.Currency,
                configuration.Hard.Currency,
                configuration.Chips.Currency,
                configuration.GoldChips.Currency);
            
            // The gold chips and chips panels are optional, while the soft and hard panels are
            // used without a null check.
            if (_goldChips != null)
            {
                _goldChips.SetCost(configuration.GoldChips);
            }

            if (_chips != null)
            {
                _chips.SetCost(configuration.Chips);
            }

            _soft.SetCost(configuration.Soft);
            _hard.SetCost(configuration.Hard);
        }

        private void Pay()
        {
            var hintsMessage = "";
            // Each check adds a localized line with the missing amount. Example: a price of 30
            // chips with 10 held passes 20.
            if (_price.GoldChips > _playerData.GoldChips)
            {
                hintsMessage += _localizer.Convert("%NOT_ENOUGH_GOLD_CHIPS%", _price.GoldChips - _playerData.GoldChips);
            }

            if (_price.Chips > _playerData.Chips)
            {
                hintsMessage += _localizer.Convert("%NOT_ENOUGH_CHIPS%", _price.Chips - _playerData.Chips);
            }
            
            if (_price.Hard > _playerData.HardCurrency)
            {
                if (!hintsMessage.IsEmpty())
                {
                    hintsMessage += "\n";
                }
                hintsMessage += _localizer.Convert("%NOT_ENOUGH_HARD%", _price.Hard - _playerData.HardCurrency);
                // A hard shortfall also opens the not-enough-hard popup alongside the hint.
                _popupManager.ShowNotEnoughHard();
            }

            // Any shortfall outside soft currency ends the click here. Soft currency is handled
            // afterwards through the exchange popup.
            if (!hintsMessage.IsEmpty())
            {
                _hintsPanel.Show(hintsMessage);
                return;
            }
            
            if (_price.Soft > _playerData.SoftCurrency)
            {
                // The popup receives the price returned by ExchangeHardForSoft and gets Spend as
                // its callback.
                var exchangePrice = _exchangeService.ExchangeHardForSoft(_price);
                _popupManager.ShowNotEnoughSoft(exchangePrice, Spend);
            }
            else
            {
                PayAction();
            }
        }

        /// <summary>
        /// Receives a price from the soft-currency popup and checks only its hard amount against
        /// the balance. If the balance covers it, PayAction runs; otherwise the hints panel lists
        /// every currency that is still short.
        /// </summary>
        private void Spend(Price price)
        {
            if (price.Hard > _playerData.HardCurrency)
            {
                var hintsMessage = "";
                
                if (price.GoldChips > _playerData.GoldChips)
                {
                    hintsMessage += _localizer.Convert("%NOT_ENOUGH_GOLD_CHIPS%", price.GoldChips - _playerData.GoldChips);
                }
                
                if (price.Chips > _playerData.Chips)
                {
                    hintsMessage += _localizer.Convert("%NOT_ENOUGH_CHIPS%", price.Chips - _playerData.Chips);
                }
                
                if (price.Hard > _playerData.HardCurrency)
                {
                    hintsMessage += _localizer.Convert("%NOT_ENOUGH_HARD%", price.Hard - _playerData.HardCurrency);
                    _popupManager.ShowNotEnoughHard();
                }
                _hintsPanel.Show(hintsMessage);
            }
            else
            {
                PayAction();
            }
        }
    }
}
