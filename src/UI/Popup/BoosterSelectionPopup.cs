/*
 * Lets the player pick boosters of one type for a module parameter upgrade. ConfigureForModule
 * must run first: it stores the type and title, rebuilds one panel for each owned booster of that
 * type, builds a row of slots sized by the service's selection limit and fills them from boosters
 * already selected. After that the popup follows BoosterService events: a new selection goes into
 * the first empty slot, and both selection and unselection refresh the "selected" counter and swap
 * the back button for the OK button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Boosters;
using Data.Modules;
using Services;
using ShipBuilding.Modules;
using UI.Boosters;
using UI.ModuleParameterUpgrade;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class BoosterSelectionPopup : global::UI.Popup.Popup
    {
        [SerializeField] private Text _title;
        [SerializeField] private Text _selectedUnitsLabel;
        [SerializeField] private BoostedValuePanel _boostedValuePanel;
        [SerializeField] private Transform _boosterSlotsRoot;
        [SerializeField] private BoosterSlotPanel _boosterSlotPanelPrefab;
        [SerializeField] private Transform _boostersRoot;
        [SerializeField] private BoosterPanel _boosterPanelPrefab;
        [SerializeField] private GameObject _backButton;
        [SerializeField] private GameObject _okButton;
        [SerializeField] private ModuleUpgradeResourcePanel _resourcePanel;

        [Inject] private PlayerData _playerData;
        [Inject] private Settings _settings;
        [Inject] private DiContainer _instantiator;
        [Inject] private BoosterService _boosterService;
        [Inject] private Localizer _localizer;

        /// <summary>
        /// Both lists own the instantiated child objects. Each refresh destroys the previous
        /// objects before clearing the list, so calling ConfigureForModule again does not pile up
        /// duplicates.
        /// </summary>
        private readonly List<BoosterPanel> _boosterPanels = new List<BoosterPanel>();
        private readonly List<BoosterSlotPanel> _boosterSlots = new List<BoosterSlotPanel>();
        
        /// <summary>
        /// Set by ConfigureForModule and read by every refresh, the counter, the slot filling and
        /// the button state.
        /// </summary>
        private BoosterType _boosterType;

        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so the service keeps no handler
            // pointing at a destroyed popup.
            _boosterService.BoosterSelected += OnBoosterSelected;
            _boosterService.BoosterUnselected += OnBoosterUnselected;
        }

        private void OnDestroy()
        {
            _boosterService.BoosterSelected -= OnBoosterSelected;
            _boosterService.BoosterUnselected -= OnBoosterUnselected;
        }

        public void ConfigureForModule(BoosterType boosterType, Module module, ModuleParameterType moduleParameterType)
        {
            _resourcePanel.SetModule(module);
            _boostedValuePanel.ConfigureForModule(module, moduleParameterType);

            _boosterType = boosterType;
            // A booster type not listed here leaves the title text as it was.
            switch (boosterType)
            {
                case BoosterType.ModuleUpgradeProbability:
                    _title.text = _localizer.Convert("%CHANCE_TO_UPGRADE%");
                    break;
                case BoosterType.ModuleParameterUpgradeChipsPrice:
                    _title.text = _localizer.Convert("%CHIP_COST%");
                    break;
                case BoosterType.ModuleParameterUpgradeSoftPrice:
                    _title.text = _localizer.Convert("%CREDIT_COST%");
                    break;            
            }
            
            // Panels and slots are rebuilt before the counter and buttons are refreshed. Slot
            // filling from existing selections happens inside RefreshBoosterSlots, after the slots
            // exist.
            RefreshBoosterPanels(module, moduleParameterType);
            RefreshBoosterSlots();
            RefreshBoosterSlotsCounter();
            RefreshControlButtons();
            _boostedValuePanel.SetBoosterType(_boosterType);
        }

        private void RefreshBoosterSlotsCounter()
        {
            var maxBooster = _boosterService.GetBoosterSelectionLimit(_boosterType);
            // Example: with a limit of 3 and two selected boosters of this type, the label is
            // localized with count 2 and max 3.
            var count = _boosterService.SelectedBoosters.Count(x => x.Type == _boosterType);
            _selectedUnitsLabel.text = _localizer.Convert("%SELECTED_UNIT%", count, maxBooster);
        }

        private void RefreshBoosterSlots()
        {
            foreach (var boosterSlot in _boosterSlots)
            {
                Destroy(boosterSlot.gameObject);
            }

            _boosterSlots.Clear();

            var slotsCount = _boosterService.GetBoosterSelectionLimit(_boosterType);
            // A limit of zero creates no slots, so the popup has no slot to show a selected
            // booster in.
            for (int i = 0; i < slotsCount; i++)
            {
                var boosterSlot = _instantiator.Instantiate<BoosterSlotPanel>(_boosterSlotPanelPrefab, _boosterSlotsRoot);
                _boosterSlots.Add(boosterSlot);
            }
            
            InitSlotsContain();
        }

        private void RefreshBoosterPanels(Module module, ModuleParameterType moduleParameterType)
        {
            foreach (var boosterPanel in _boosterPanels)
            {
                Destroy(boosterPanel.gameObject);
            }
            _boosterPanels.Clear();

            // Only booster ids the player holds at least one of count as available. A settings
            // entry is kept only when both its type and its id match.
            var availableBoosters = _playerData.Boosters.Boosters.Where(x => x.Count > 0).Select(x => x.Id).ToList();
            List<BoosterPanelData> boosterPanelDatas = new List<BoosterPanelData>();
            foreach (var boosterSettings in _settings.Boosters.Boosters)
            {
                if (_boosterType == boosterSettings.Type && availableBoosters.Contains(boosterSettings.Id))
                {
                    var boosterEffectValue = _boosterService.GetModuleParameterValueChanges(module, moduleParameterType, boosterSettings);
                    boosterPanelDatas.Add(new BoosterPanelData(boosterSettings, module, moduleParameterType, boosterEffectValue));
                }
            }

            // Probability boosters are listed by effect from highest to lowest, and both price
            // types from lowest to highest. For example, effects 5 and 15 list as 15, 5 for
            // probability and as 5, 15 for price.
            boosterPanelDatas = _boosterType == BoosterType.ModuleUpgradeProbability ? 
                boosterPanelDatas.OrderByDescending(panelData => panelData.BoosterEffectValue).ToList() : 
                boosterPanelDatas.OrderBy(panelData => panelData.BoosterEffectValue).ToList();
            
            foreach (var boosterPanelData in boosterPanelDatas)
            {
                var boosterPanel = _instantiator.Instantiate<BoosterPanel>(_boosterPanelPrefab, _boostersRoot);
                boosterPanel.SetBoosterPanelData(boosterPanelData);
                
                _boosterPanels.Add(boosterPanel);
            }
        }

        private void RefreshControlButtons()
        {
            var isAnyBoosterSelected = _boosterService.IsAnyBoosterSelected(_boosterType);
            // Back is shown only when nothing of this type is selected and OK only when something
            // is, so exactly one of the two is active.
            _backButton.gameObject.SetActive(!isAnyBoosterSelected);
            _okButton.gameObject.SetActive(isAnyBoosterSelected);
        }
        
        /// <summary>
        /// Only the counter and buttons are refreshed here; no slot is cleared in this class when a
        /// booster is unselected.
        /// </summary>
        private void OnBoosterUnselected(BoosterSettings boosterSettings)
        {
            RefreshBoosterSlotsCounter();
            RefreshControlButtons();
        }

        private void OnBoosterSelected(BoosterSettings boosterSettings)
        {
            // The booster goes into the first empty slot. If every slot is full it appears in
            // none, but the counter still updates.
            foreach (var boosterSlot in _boosterSlots)
            {
                if (boosterSlot.IsEmpty)
                {
                    boosterSlot.SetBooster(boosterSettings);
                    break;
                }
            }
            RefreshBoosterSlotsCounter();
            RefreshControlButtons();
        }
        
        /// <summary>
        /// Gives the selected boosters of the current type to the slots in order. It stops when the
        /// boosters run out, and boosters beyond the number of slots stay unplaced.
        /// </summary>
        private void InitSlotsContain()
        {
            var selectedBoosters = _boosterService.SelectedBoosters.Where(x => x.Type == _boosterType).ToList();
            foreach (var slot in _boosterSlots)
            {
                // ToList made a separate list, so removing each placed booster lets FirstOrDefault
                // return the next one without changing the service's own collection.
                var booster = selectedBoosters.FirstOrDefault();
                if (booster == null)
                {
                    break;
                }

                slot.SetBooster(booster);
                selectedBoosters.Remove(booster);
            }
        }
    }
}
