/*
 * Popup for upgrading one module and its individual parameters. Awake builds the value formatter,
 * subscribes to module-service and booster-service events, and locks the module UI handler.
 * SetModule must then be called to fill the panels and the module-upgrade button. Picking a
 * parameter goes through SwitchParameter, which refreshes the shown upgrade probability and the
 * parameter pay button. Selecting boosters changes those figures, and _boosterApplied remembers
 * whether a booster affected each figure on the previous refresh, so removing a booster also
 * animates the value back. OnDestroy reverses the subscriptions, unlocks the handler and clears
 * the booster selection.
 */
using Audio;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using Data;
using Data.Modules;
using DG.Tweening;
using Modules;
using Services;
using UI.ModuleInfo;
using UI.ModuleInfo.ParametersDataProviders;
using UI.Popup;
using UI.Buttons;
using ShipBuilding.Modules;
using Utils;
using Utils.Localization;
using Zenject;
using Events;
using Data.Boosters;

namespace UI.ModuleParameterUpgrade {
    public class ModuleUpgradesPopup : Popup.Popup {
        [SerializeField] private Color _overclockLevelColor;
        [SerializeField] private Color _positiveValuesDiffColor;
        [SerializeField] private Color _negativeValuesDiffColor;
        [SerializeField] private int _parameterDiffStringFontSize;
        [SerializeField] private int _parameterValueUnitsFontSize;
        [SerializeField] private GameObject _moduleOverclockRoot;
        [SerializeField] private Text _moduleOverclockLabel;
        [SerializeField] private Button _backButton;
        [SerializeField] private GameObject _upgradeParameterInfoRoot;
        [SerializeField] private PayButton _upgradeParameterButton;
        [SerializeField] private Text _upgradeModuleToLevelLabel;
        [SerializeField] private PayButton _upgradeModuleButton;
        [SerializeField] private ModuleUpgradeResourcePanel _resourcePanel;
        [SerializeField] private ModuleParametersUpgradePanel _moduleParametersUpgradePanel;
        [SerializeField] private ParametersVisualSettings _parametersVisualSettings;
        [SerializeField] private AbstractConnector.ConnectorsVisualSettings _connectorsVisualSettings;
        [SerializeField] private ParameterUpgradeTween _parameterUpgradeTween;
        [SerializeField] private EnhancedButton _probabilityBoosterButton;
        [SerializeField] private EnhancedButton _chipsBoosterButton;
        [SerializeField] private EnhancedButton _softBoosterButton;
        [SerializeField] private BuildHelper _hintsPanel;
        [SerializeField] private Text _probabilityValue;
        [SerializeField] private ModuleParameterNextLevelPanel _pickedParameterPanel;

        [Inject] private BoosterService _boosterService;
        [Inject] private ModuleDatabase _moduleDatabase;
        [Inject] private DiContainer _diContainer;
        [Inject] private PlayerData _playerData;
        [Inject] private ModuleService _moduleService;
        [Inject] private PopupManager _popupManager;
        [Inject] private Settings _settings;
        [Inject] private Localizer _localizer;
        private TrackerManager TrackerManager { get; } = BehaviourSingleton<TrackerManager>.Instance;

        /// <summary>
        /// The singleton may be absent, which is why Awake and OnDestroy null-check it before
        /// locking or unlocking.
        /// </summary>
        private readonly ModuleUIHandler _moduleUiHandler = NonPersistentSingleton<ModuleUIHandler>.Instance;

        public ParameterUpgradeTween ParameterUpgradeTween => _parameterUpgradeTween;

        /// <summary>
        /// Last probability drawn. A new tween starts from this value, and small changes are
        /// compared against it.
        /// </summary>
        private float _oldProbability;
        private Tween _tween;
        private ModuleParameterPanelFormat _generalParameterPanelFormat;
        private ModuleParameterDataFormatter _moduleParameterDataFormatter;
        private ModuleParameter _pickedModuleParameter;
        private Module _module;
        private IParametersDataProvider _parameterDataProvider;

        /// <summary>
        /// One flag for each boostable figure. Each flag is true when that figure was boosted on
        /// its last refresh, and it is read on the next refresh to decide whether to animate the
        /// change.
        /// </summary>
        private readonly Dictionary<BoosterType, bool> _boosterApplied = new Dictionary<BoosterType, bool> {
            {BoosterType.ModuleUpgradeProbability, false},
            {BoosterType.ModuleParameterUpgradeChipsPrice, false},
            {BoosterType.ModuleParameterUpgradeSoftPrice, false}
        };

        /// <summary>
        /// The data provider is created once here and shared with the picked-parameter panel. The
        /// order matters: the picked panel is given the module before PickFirst selects a
        /// parameter, and the module-upgrade button is refreshed first.
        /// </summary>
        public void SetModule(Module module) {
            _module = module;
            _parameterDataProvider = _module.CreateParametersDataProvider();

            _pickedParameterPanel.SetModule(_module, _parameterDataProvider);
            _moduleParametersUpgradePanel.SetModule(module);

            RefreshUpgradeModuleButton();

            _moduleParametersUpgradePanel.PickFirst();
            _resourcePanel.SetModule(_module);

            var canUpgradeModule = _moduleService.CanUpgradeModules;

            // While module upgrades are locked, the label shows the required player level in the
            // overclock colour and the picked-parameter panel is hidden.
            if (!canUpgradeModule) {
                var coloredValue = StringUtil.GetColoredString(_settings.RequiredPlayerLevelToUpgradeModules.ToString(), _overclockLevelColor);
                _moduleOverclockLabel.text = _localizer.Convert("%MODULE_OVERCLOCK_UNLOCK%", coloredValue);
                _pickedParameterPanel.gameObject.SetActive(false);
            }

            _moduleOverclockRoot.SetActive(!_moduleService.CanUpgradeModules);
            
            TrackerManager.PrepareEvent(TrackEventName.TE_TechUpgradeOpen);
            TrackerManager.AddEventAttribute("Tech", _module.ModuleKey);
            TrackerManager.FlushPreparedEvent();
            
            // This reads _pickedModuleParameter, which only SwitchParameter assigns, so the panel
            // stays hidden unless a parameter was picked by now. It also stays hidden whenever
            // upgrades are locked.
            _pickedParameterPanel.gameObject.SetActive(_pickedModuleParameter != null && canUpgradeModule);
        }

        private void Awake() {
            // The layout is rebuilt immediately so sizes are correct before any child panel reads
            // them.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());

            _moduleParameterDataFormatter = _diContainer.Instantiate<ModuleParameterDataFormatter>();
            // These are rich-text formats. With _parameterDiffStringFontSize 20, the first becomes
            // "{0} <size=20>({1}{2})</size>", so the bracketed part renders at size 20.
            _moduleParameterDataFormatter.ParentValueFormat = "{0} <size=" + _parameterDiffStringFontSize + ">({1}{2})</size>";
            _moduleParameterDataFormatter.ValueUnitsFormat = "{0} <size=" + _parameterValueUnitsFontSize + ">{1}</size>";
            _moduleParameterDataFormatter.PositiveDiffColor = _positiveValuesDiffColor;
            _moduleParameterDataFormatter.NegativeDiffColor = _negativeValuesDiffColor;
            _pickedParameterPanel.SetModuleParameterDataFormatter(_moduleParameterDataFormatter);

            _backButton.onClick.AddListener(Back);

            _moduleService.ModuleParameterChanged += OnModuleParameterChanged;
            _moduleService.ModuleChanged += OnModuleChanged;
            _moduleService.ParameterUpgradeResultTaken += OnParameterUpgradeResultTaken;
            _moduleParametersUpgradePanel.ModuleParameterPicked += ModuleParameterPicked;
            _moduleParametersUpgradePanel.SetVisualSettings(_parametersVisualSettings);
            _pickedParameterPanel.SetParametersVisualSettings(_parametersVisualSettings);
            _moduleParametersUpgradePanel.SetVisualSettingsForConnectors(_connectorsVisualSettings);

            // The handler is reset and locked while the popup is open. OnDestroy unlocks it.
            if (_moduleUiHandler != null) {
                _moduleUiHandler.ResetLastModule();
                _moduleUiHandler.Lock();
            }
            
            EventManager.Attach<EndSceneChangingEvent>(OnSceneChanged);

            _probabilityBoosterButton.onClick.AddListener(ShowProbabilityBoosters);
            _softBoosterButton.onClick.AddListener(ShowSoftPriceBoosters);
            _chipsBoosterButton.onClick.AddListener(ShowChipsPriceBoosters);

            _boosterService.BoosterSelectionCleared += OnBoosterSelectionCleared;
        }

        private void OnDestroy() {
            _moduleService.ModuleParameterChanged -= OnModuleParameterChanged;
            _moduleService.ModuleChanged -= OnModuleChanged;
            _moduleService.ParameterUpgradeResultTaken -= OnParameterUpgradeResultTaken;
            _boosterService.BoosterSelectionCleared -= OnBoosterSelectionCleared;

            if (_moduleUiHandler != null) {
                _moduleUiHandler.Unlock();
            }

            EventManager.Detach<EndSceneChangingEvent>(OnSceneChanged);
            // Clearing the selection on close stops boosters chosen here from carrying over to the
            // next opening.
            _boosterService.ClearSelectedBoosters();
        }


        private void OnSceneChanged(EndSceneChangingEvent args) {
            Close();
        }

        /// <summary>
        /// Only a failed upgrade result triggers a refresh of the probability and the parameter
        /// button here.
        /// </summary>
        private void OnParameterUpgradeResultTaken(ModuleService.ParameterUpgradeResultTakenArgs args) {
            if (args.Success) {
                return;
            }

            RefreshProbability();
            RefreshUpgradeParameterButton();
        }

        private void ShowSoftPriceBoosters() {
            // The cost function is evaluated at the parameter's LevelWithModule and rounded. A
            // missing function counts as 0. Example: 1.4 rounds to 1, which is at most 1, so the
            // hint is shown instead of the booster list.
            var softCost = Mathf.RoundToInt(_pickedModuleParameter.Settings.Upgrade.SoftCost?.Calculate(_pickedModuleParameter.LevelWithModule) ?? 0);

            if (softCost <= 1) {
                _hintsPanel.Show(_localizer.Convert("%SOFT_CAN_NOT_BE_BOOSTED_LESSER_THAN_1%"));
                return;
            }

            ShowBoosters(BoosterType.ModuleParameterUpgradeSoftPrice);
        }

        private void ShowChipsPriceBoosters() {
            var chipCost = Mathf.RoundToInt(_pickedModuleParameter.Settings.Upgrade.ChipsCost?.Calculate(_pickedModuleParameter.LevelWithModule) ?? 0);

            if (chipCost <= 1) {
                _hintsPanel.Show(_localizer.Convert("%CHIPS_CAN_NOT_BE_BOOSTED_LESSER_THAN_1%"));
                return;
            }

            ShowBoosters(BoosterType.ModuleParameterUpgradeChipsPrice);
        }

        private void ShowProbabilityBoosters() {
            // Example: a calculated 99.6 rounds to 100, which is at least 100, so no probability
            // booster can be picked.
            var probability = Mathf.RoundToInt(_pickedModuleParameter.Settings.Upgrade.Probability?.Calculate(_pickedModuleParameter.LevelWithModule) ?? 0);

            if (probability >= 100) {
                _hintsPanel.Show(_localizer.Convert("%PROBABILITY_CAN_NOT_BE_BOOSTED_MORE_THAN_100%"));
                return;
            }

            ShowBoosters(BoosterType.ModuleUpgradeProbability);
        }

        private void ShowBoosters(BoosterType boosterType) {
            if (!_boosterService.HasBoosters(boosterType)) {
                _hintsPanel.Show(_localizer.Convert("%BOOSTERS_NOT_FOUND%"));
                return;
            }

            var popup = _popupManager.ShowBoosterSelectionPopup(boosterType, _module, _pickedModuleParameter.Type);
            // After the selection popup closes, the button and probability are redrawn so any
            // booster chosen in it shows up.
            popup.Closed += BoostersOnClosed;
        }

        private void BoostersOnClosed() {
            RefreshUpgradeParameterButton();
            RefreshProbability();
        }

        private void OnBoosterSelectionCleared() {
            RefreshUpgradeParameterButton();
            RefreshProbability();
        }

        private void Back() {
            Close();
        }

        private void ModuleParameterPicked(ModuleParameterVisualData parameterVisualData) {
            SwitchParameter(parameterVisualData);
        }

        private void SwitchParameter(ModuleParameterVisualData moduleParameterVisualData) {
            _pickedParameterPanel.SetModuleParameterData(moduleParameterVisualData);
            // The visual data carries only the parameter type, so the module is asked for the
            // matching parameter. A null result hides the picked panel.
            _pickedModuleParameter = _module.GetModuleParameter(moduleParameterVisualData.ParameterType);
            _pickedParameterPanel.gameObject.SetActive(_pickedModuleParameter != null);

            RefreshProbability();
            RefreshUpgradeParameterButton();
        }

        private void OnModuleChanged(Module module) {
            // Events for any other module instance are ignored. The comparison is by reference,
            // not by key.
            if (_module == null || _module != module) {
                return;
            }

            RefreshModuleData();
            RefreshProbability();
            RefreshUpgradeParameterButton();
            RefreshUpgradeModuleButton();

            _pickedParameterPanel.gameObject.SetActive(_pickedModuleParameter != null);
        }

        private void OnModuleParameterChanged(ModuleService.ModuleParameterChangedArgs args) {
            // Only a change to the parameter currently shown in this popup's module is handled.
            // For that one, the module data is reloaded from player data and the panel's visual
            // data is fetched again.
            if (_module == null || _pickedModuleParameter == null || _module.ModuleKey != args.ModuleKey || args.ParameterType != _pickedModuleParameter.Type) {
                return;
            }

            RefreshModuleData();

            var moduleParameterVisualData = _moduleParametersUpgradePanel.GetParameterVisualData(args.ParameterType);
            _pickedParameterPanel.SetModuleParameterData(moduleParameterVisualData);
            _pickedParameterPanel.gameObject.SetActive(_pickedModuleParameter != null);

            if (_pickedModuleParameter?.Type == args.ParameterType) {
                RefreshProbability();
            }
        }

        private void RefreshModuleData() {
            // If player data has no entry for this module key, FirstOrDefault passes null to
            // SetModuleData.
            var moduleData = _playerData.ModulesData.Modules.FirstOrDefault(x => x.ModuleId == _module.ModuleKey);
            _module.SetModuleData(moduleData);
        }

        /// <summary>
        /// The local named tween is true when a probability booster is selected. In that case the
        /// booster service gives the boosted value, and it is animated. Otherwise the base value is
        /// shown, animated only if a booster was applied last time, so removing one tweens back.
        /// Example: a base of 40 boosted to 60 tweens 40 to 60, and clearing the booster tweens 60
        /// back to 40.
        /// </summary>
        private void RefreshProbability() {
            var tween = _boosterService.IsAnyBoosterSelected(BoosterType.ModuleUpgradeProbability);

            if (tween) {
                var probability = _boosterService.GetModuleParameterUpgradeValue(_module, _pickedModuleParameter.Type,
                    BoosterType.ModuleUpgradeProbability);
                SetProbability(probability, true);
            }
            else {
                if (_pickedModuleParameter == null) {
                    return;
                }

                var probability = Mathf.RoundToInt(_pickedModuleParameter?.Settings.Upgrade.Probability?.Calculate(_pickedModuleParameter.LevelWithModule) ?? 0);
                SetProbability(probability, _boosterApplied[BoosterType.ModuleUpgradeProbability]);
            }

            // The flag is saved after drawing, because the else branch needs the previous value.
            _boosterApplied[BoosterType.ModuleUpgradeProbability] = tween;
        }

        private void SetProbability(float probability, bool tween = false) {
            _tween.SafeKill();

            // Changes under 0.05 are ignored, and the last stored value is redrawn in case a
            // tween was stopped part way.
            if (Mathf.Abs(_oldProbability - probability) < 0.05) {
                _probabilityValue.text = $"{_oldProbability}%";
                return;
            }

            if (!tween) {
                _probabilityValue.text = $"{probability}%";
                _oldProbability = probability;
                return;
            }

            // This is a one-second tween from the last stored value to the target, and the text
            // shows the rounded value on each update.
            _tween = DOVirtual.Float(_oldProbability, probability, 1f, value => {
                gameObject.SetActive(Math.Abs(value) > 0.05);
                if (!gameObject.activeSelf) {
                    return;
                }

                _probabilityValue.text = $"{Mathf.RoundToInt(value)}%";
            }).Play();

            // The target is stored at once rather than when the tween ends, so a refresh that
            // interrupts it compares against and starts from the new target.
            _oldProbability = probability;
        }

        private void RefreshUpgradeModuleButton() {
            // The button is shown only when an upgrade is available and the module is not at its
            // last level. Otherwise the parameter info area is shown in its place.
            var showUpgradeModuleButton = _moduleService.IsModuleUpgradeAvailable(_module, null) && !_moduleService.IsModuleFullyUpgraded(_module, null);

            _upgradeModuleButton.gameObject.SetActive(showUpgradeModuleButton);
            _upgradeParameterInfoRoot.SetActive(!showUpgradeModuleButton);

            if (!showUpgradeModuleButton) {
                return;
            }

            // The label shows the next level, while the cost comes from the upgrade settings for
            // the current level. Example: at level 3 it reads level 4 and uses level-3 settings.
            _upgradeModuleToLevelLabel.text = _localizer.Convert("%UPGRADE_TO_LEVEL%", _module.Level + 1);

            var upgradeSettings = _module.GetUpgradeSettings(_module.Level);
            _upgradeModuleButton.Configure(new PayButton.Configuration {
                Soft = new CostPanel.Configuration(upgradeSettings.UpgradeSoftCost),
                Hard = new CostPanel.Configuration(upgradeSettings.UpgradeHardCost),
                GoldChips = new CostPanel.Configuration(upgradeSettings.UpgradeGoldChipsCost)
            });

            _upgradeModuleButton.PayAction = () => {
                _moduleService.UpgradeModule(_module);
            };

            // This is sent every time the button is configured visible, so listeners may receive
            // it repeatedly for the same module.
            EventManager.Send(new ModuleUpgradeButtonShown(_module));
        }

        private void RefreshUpgradeParameterButton() {
            var upgradeSettings = _pickedModuleParameter?.Settings.Upgrade;
            
            // The pay button is built and shown only when the picked parameter has upgrade
            // settings and the service reports its upgrade state as Available.
            var refreshButton = upgradeSettings != null && _moduleService.GetParameterUpgradeState(_module, _pickedModuleParameter.Type) == ParameterUpgradeState.Available;

            if (refreshButton) {
                PayButton.Configuration upgradeSettingsConfiguration = default(PayButton.Configuration);
                FillCostInPayButtonConfiguration(BoosterType.ModuleParameterUpgradeChipsPrice, upgradeSettings.ChipsCost, _pickedModuleParameter, out upgradeSettingsConfiguration.Chips);
                FillCostInPayButtonConfiguration(BoosterType.ModuleParameterUpgradeSoftPrice, upgradeSettings.SoftCost, _pickedModuleParameter, out upgradeSettingsConfiguration.Soft);
                // The hard cost has no booster path. It is always the rounded calculation, and 0
                // when there is no function.
                upgradeSettingsConfiguration.Hard.Currency = Mathf.RoundToInt(upgradeSettings.HardCost?.Calculate(_pickedModuleParameter.LevelWithModule) ?? 0);
                
                _upgradeParameterButton.Configure(upgradeSettingsConfiguration);
                // The lambda reads _pickedModuleParameter when it is clicked, not when it is
                // created.
                _upgradeParameterButton.PayAction = () => { _moduleService.UpgradeParameter(_module, _pickedModuleParameter.Type); };
            }

            _upgradeParameterButton.gameObject.SetActive(refreshButton);
        }

        /// <summary>
        /// Works like RefreshProbability, but for one cost. A selected booster supplies the boosted
        /// amount and forces animation. Otherwise the rounded base cost is used, animated only when
        /// that booster was applied on the previous refresh. The flag is updated at the end.
        /// </summary>
        private void FillCostInPayButtonConfiguration(BoosterType boosterType, Function propertyFunction, ModuleParameter moduleParameter, out CostPanel.Configuration currency) {
            var tween = _boosterService.IsAnyBoosterSelected(boosterType);
            if (tween) {
                currency.Currency = _boosterService.GetModuleParameterUpgradeValue(_module, _pickedModuleParameter.Type, boosterType);
                currency.Animate = true;
            } else {
                currency.Currency = Mathf.RoundToInt(propertyFunction?.Calculate(moduleParameter.LevelWithModule) ?? 0);
                currency.Animate = _boosterApplied[boosterType];
            }

            _boosterApplied[boosterType] = tween;
        }
    }
}
