/*
 * Shows one black market module row. Configure stores the module and its hard-cost flag, then
 * redraws the name, level, addon lines, icon, price and lock graphics. A module whose level the
 * player has reached shows a soft price; otherwise it shows a hard price only if the row was
 * flagged, and no price if not. Buying goes through the exchange service or a hard currency check,
 * then asks the server to unlock the tech. On success the row hides itself and raises
 * ModuleUnlocked, which BlackMarketPanel uses to rebuild.
 */
using System;
using System.Collections.Generic;
using Data;
using Data.Purchases;
using JetBrains.Annotations;
using ShipBuilding.Modules;
using UI.Labels;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.BlackMarket
{
    public class ItemPanel : MonoBehaviour
    {
        private const string LvlPrefix = "lvl ";
        
        [SerializeField] private AddonDescriptionPanel _addonDescriptionPanelPrefab;
        [SerializeField] private Transform _addonDescriptions;
        [SerializeField] private Text _moduleName;
        [SerializeField] private Image _moduleIcon;
        [SerializeField] private ModuleModificationLabel _modificationLabel;
        [SerializeField] private Text _requiredLevel;
        [SerializeField] private Text _softPrice;
        [SerializeField] private GameObject _softPriceRoot;
        [SerializeField] private Text _hardPrice;
        [SerializeField] private GameObject _hardPriceRoot;
        
        [SerializeField] private GameObject _lockedByLevelGraphic;
        [SerializeField] private GameObject _lockedByPreviousGraphic;

        [Inject] DiContainer _instantiator;
        [Inject] private PlayerData _playerData;
        [Inject] private ServerManager _serverManager;
        [Inject] private PopupManager _popupManager;
        [Inject] private Localizer _localizer;
        [Inject] private FirstTimeFlow _firstTimeFlow;
        [Inject] private ExchangeService _exchangeService;

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event Action ModuleUnlocked = delegate { };

        public Module Module { get; private set; }
        public bool IsAvailableByHardCost { get; private set; }

        private bool IsAvailable => _playerData.PlayerLevel >= Module.RequiredPlayerLevel;

        private readonly List<AddonDescriptionPanel> _addonDescriptionPanels = new List<AddonDescriptionPanel>();

        public void Configure(Module module, bool isAvailableByHardCost)
        {
            // Both values must be set before the Update calls, because all of them read them.
            IsAvailableByHardCost = isAvailableByHardCost;
            
            Module = module;
            
            UpdateDescription();
            UpdateIcon();
            UpdatePrice();
            UpdateLockState();
        }

        [UsedImplicitly]
        public void BuyItemForSoft()
        {
            // With fakeStatistics on, the purchase is applied only to FirstTimeFlow's own soft and
            // tech lists and announced by events; no server request is made.
            if (_firstTimeFlow.fakeStatistics)
            {
                _firstTimeFlow.fakeSoft -= Module.Cost;
                _firstTimeFlow.fakeTechs.Add(Module.name);
                _firstTimeFlow.data.OnTechUnlock.Invoke();
                EventManager.Send(new TechsUnlocksChangedEvent(_firstTimeFlow.fakeTechs));
            }
            else
            {
                // The server unlock runs from the purchase callback with onlyHard false.
                _exchangeService.TryBuyForSoft(Module.Cost, price => UnlockTech(false));
            }
        }

        [UsedImplicitly]
        public void BuyItemForHard()
        {
            // The hard price is checked locally before the server call; too little currency shows
            // the not-enough popup.
            if (_playerData.HardCurrency < Module.HardCost)
            {
                _popupManager.ShowNotEnoughHard();
                return;
            }

            UnlockTech(true);
        }

        private void UnlockTech(bool onlyHard)
        {
            _serverManager.UnlockTech(Module.name, onlyHard, true, () =>
            {
                // This uses Unity's overloaded null check: the callback can arrive after this
                // panel was destroyed, and touching gameObject then would throw.
                if (this != null)
                {
                    gameObject.SetActive(false);
                    
                    // Raised after hiding; BlackMarketPanel reacts with a full Refresh.
                    ModuleUnlocked();
                    
                    //Скрыть кнопку разблокировки просто здесь нельзя - из-за того, что одна из кнопок недоступна
                    //по цене
                }
            });
        }

        private void UpdateDescription()
        {
            _moduleName.text = _localizer.Convert(Module.ModuleName);
            // Shown as "lvl " followed by the number, for example "lvl 6".
            _requiredLevel.text = LvlPrefix + Module.RequiredPlayerLevel;
            
            UpdateAddonDescriptions();
        }
        
        private void UpdateAddonDescriptions()
        {
            // Addon panels are pooled like item panels: all are hidden, then the first
            // ModDescription.Count of them are refilled and shown.
            foreach (AddonDescriptionPanel existingPanel in _addonDescriptionPanels)
            {
                existingPanel.gameObject.SetActive(false);
            }
            
            for (var i = 0; i < Module.ModDescription.Count; i++)
            {
                Module.ModuleAddonDescription addonDescription = Module.ModDescription[i];
                
                AddonDescriptionPanel addonDescriptionPanel;
                
                if (i < _addonDescriptionPanels.Count)
                {
                    addonDescriptionPanel = _addonDescriptionPanels[i];
                }
                else
                {
                    addonDescriptionPanel = CreateAddonDescription();
                    
                    _addonDescriptionPanels.Add(addonDescriptionPanel);
                }
                
                addonDescriptionPanel.SetAddonDescription(addonDescription);
                
                addonDescriptionPanel.gameObject.SetActive(true);
            }
        }

        private AddonDescriptionPanel CreateAddonDescription()
        {
            var addonDescriptionPanel = _instantiator.InstantiatePrefabForComponent<AddonDescriptionPanel>(_addonDescriptionPanelPrefab);
            
            addonDescriptionPanel.transform.SetParent(_addonDescriptions, false);
            
            return addonDescriptionPanel;
        }

        private void UpdateIcon()
        {
            _moduleIcon.sprite = Module.Icon;
            _modificationLabel.SetModule(Module);
        }

        private void UpdatePrice()
        {
            // Both roots start hidden, so a module with neither level nor hard availability shows
            // no price.
            _softPriceRoot.SetActive(false);
            _hardPriceRoot.SetActive(false);
            
            if (IsAvailable)
            {
                _softPriceRoot.SetActive(true);
                _softPrice.text = Module.Cost.ToString();
            }
            else if (IsAvailableByHardCost)
            {
                _hardPrice.text = Module.HardCost.ToString();
                _hardPriceRoot.SetActive(true);
            }
        }

        private void UpdateLockState()
        {
            _lockedByLevelGraphic.SetActive(!IsAvailable);
            // The previous-lock graphic appears only when the module is beyond both the player's
            // level and the hard-cost window.
            _lockedByPreviousGraphic.SetActive(!IsAvailable && !IsAvailableByHardCost);
        }
    }
}
