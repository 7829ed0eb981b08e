/*
 * Drives one toggle button in a module's parameter-upgrade view. It shows the parameter's icon,
 * its level as text and as two complementary fill bars, and a visual state (locked, unavailable,
 * available or upgraded) that also drives the linked connectors. ConfigureParameter binds the
 * button to a module and parameter type and fills in the data. Later state changes arrive through
 * ModuleService.ModuleParameterChanged, filtered to this module key and parameter type. If an
 * upgrade tween is set and still waiting for its continue click, that refresh is deferred until
 * the click. SetVisualSettings has to run before ConfigureParameter, because RefreshState reads
 * its colors unconditionally.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using Data.Modules;
using Modules;
using ShipBuilding.Modules;
using UI.ModuleInfo;
using UI.ModuleInfo.ParametersDataProviders;
using UI.Buttons;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.ModuleParameterUpgrade
{
    [RequireComponent(typeof(EnhancedToggle))]
    public class ModuleParameterUpgradePanel : MonoBehaviour
    {
        /// <summary>
        /// Raised with the parameter type only when the toggle turns on. Starting with an empty
        /// delegate lets Invoke run while nothing is subscribed.
        /// </summary>
        public Action<ModuleParameterType> ModuleParameterToggled = delegate { };
    
        [SerializeField]
        private Image _icon;
        
        [SerializeField]
        private Image _upgradedIcon;
    
        [SerializeField]
        private Image _locker;
    
        [SerializeField]
        private Image _borders;
        
        [SerializeField]
        private Image _backgroundActive;
    
        [SerializeField]
        private Image _backgroundInactive;
    
        [SerializeField]
        private Text _level;
    
        /// <summary>
        /// Seconds each fill-bar tween takes.
        /// </summary>
        [SerializeField]
        private float _fillDuration = 1f;
    
        /// <summary>
        /// Format for the level label: current level, then levels count. For example, level 2 of 5
        /// gives "2/5".
        /// </summary>
        [SerializeField]
        private string _levelMask = "{0}/{1}";
        
        /// <summary>
        /// Connectors are addressed by this panel's sibling index, so moving the panel under its
        /// parent changes which connector slot it drives.
        /// </summary>
        [SerializeField]
        private List<AbstractConnector> _connectors;
    
        [Inject]
        private readonly ImageFactory _imageFactory;
        
        [Inject]
        private readonly ModuleService _moduleService;

        public bool ParameterToggled => Toggle.isOn;
    
        public ModuleParameterType ParameterType { get; private set; }

        public string ModuleKey => _module.ModuleKey;
    
        public ParameterUpgradeState State => _state;
    
        private Toggle _toggle;

        private ParametersVisualSettings _parametersVisualSettings;

        private ParameterUpgradeState _state;

        private IParametersDataProvider _provider;

        private Module _module;
    
        private ModuleParameter _moduleParameter;

        private bool _isSpecific;
    
        private ParameterUpgradeTween _parameterUpgradeTween;

        /// <summary>
        /// Set when ConfigureParameter binds a different module. It stays set until a RefreshState
        /// call gets past its early return.
        /// </summary>
        private bool _moduleChanged;

        /// <summary>
        /// Fetched lazily with GetComponent on first use, which can be as early as Awake.
        /// </summary>
        private Toggle Toggle
        {
            get
            {
                if (_toggle == null)
                {
                    _toggle = GetComponent<Toggle>();
                }
            
                return _toggle;
            }
        }

        private void Awake()
        {
            Toggle.onValueChanged.AddListener(ToggleParameter);
            // Subscribed in Awake, before any module is bound. ModuleParameterChanged ignores
            // events while _module is null.
            _moduleService.ModuleParameterChanged += ModuleParameterChanged;
        }

        private void OnDestroy()
        {
            _moduleService.ModuleParameterChanged -= ModuleParameterChanged;
        }
    
        public void SetParameterUpgradeTween(ParameterUpgradeTween parameterUpgradeTween)
        {
            _parameterUpgradeTween = parameterUpgradeTween;
        }
        
        public void ConfigureParameter(
            Module module, 
            ModuleParameterType type, 
            ModuleParameterVisualSettings moduleParameterVisualSettings)
        {
            name = $"UpgradeParameterButton{type}";
            // Compared before _module is overwritten. This lets RefreshState skip re-applying an
            // unchanged state for the newly bound module.
            _moduleChanged = _module != module;
            ParameterType = type;
            _module = module;
            _moduleParameter = module.GetModuleParameter(ParameterType);
            _isSpecific = moduleParameterVisualSettings.IsSpecific;
            _icon.sprite = _imageFactory.GetParameterIcon(moduleParameterVisualSettings.IconId);
            RefreshData();
            // No state is passed, and no switch case handles the default. So this call leaves the
            // visuals as they are and can at most clear _moduleChanged.
            RefreshState();
        }

        public void SetFillAmount(float amount)
        {
            // DOKill stops any running fill tween on each bar, so a new target replaces an
            // unfinished animation instead of competing with it. The two bars are complementary:
            // an amount of 0.4 animates the active bar to 0.4 and the inactive bar to 0.6.
            _backgroundActive.DOKill();
            _backgroundActive.DOFillAmount(amount, _fillDuration).Play();
            _backgroundInactive.DOKill();
            _backgroundInactive.DOFillAmount(1f - amount, _fillDuration).Play();
        }

        private void ModuleParameterChanged(ModuleService.ModuleParameterChangedArgs args)
        {
            if (_module == null)
            {
                return;
            }
        
            // Events for other modules, or for other parameters of this module, are ignored.
            if (_module.ModuleKey != args.ModuleKey || ParameterType != args.ParameterType)
            {
                return;
            }

            // While a tween is set and its continue click hasn't happened yet, the update is
            // queued in a coroutine instead of applied now.
            if (_parameterUpgradeTween != null && _parameterUpgradeTween.ClickedToContinue == false)
            {
                StartCoroutine(WaitAnimationAndRefresh(args.ParameterState));
            }
            else
            {
                RefreshData();
                RefreshToggledState();
                RefreshState(args.ParameterState);
            }
        }

        private IEnumerator WaitAnimationAndRefresh(ParameterUpgradeState state)
        {
            // WaitUntil checks the predicate once per frame. Each queued event later applies the
            // state it captured.
            yield return new WaitUntil(() => _parameterUpgradeTween.ClickedToContinue);
            RefreshData();
            RefreshToggledState();
            RefreshState(state);
        }
    
        public void ToggleOn()
        {
            Toggle.isOn = true;
        }

        /// <summary>
        /// Locked: the toggle can't be clicked, the lock shows and the level text hides. Connectors
        /// stay visible but disabled.
        /// </summary>
        private void LockedState()
        {
            _state = ParameterUpgradeState.Locked;
            Toggle.interactable = false;
            _icon.enabled = true;
            _locker.enabled = true;
            _upgradedIcon.enabled = false;
            _level.enabled = false;
            
            if (Toggle.isOn)
            {
                // Turning the toggle off fires onValueChanged, which runs ToggleParameter. That
                // calls RefreshState with no state, which matches no case, so this does not
                // recurse.
                Toggle.isOn = false;
            }
            
            SetEnabledForConnectors(false);
            SetVisibleForConnectors(true);
        }

        /// <summary>
        /// Unlike Locked, the toggle stays clickable here and the connectors are hidden.
        /// </summary>
        private void UnavailableState()
        {
            _state = ParameterUpgradeState.Unavailable;
            Toggle.interactable = true;
            _icon.enabled = true;
            _locker.enabled = true;
            _upgradedIcon.enabled = false;
            _level.enabled = false;
            
            if (Toggle.isOn)
            {
                Toggle.isOn = false;
            }
            
            SetEnabledForConnectors(false);
            SetVisibleForConnectors(false);
        }

        /// <summary>
        /// Leaves the toggle's on/off value untouched, shows the level text, and shows the
        /// connectors without enabling them.
        /// </summary>
        private void AvailableState()
        {
            _state = ParameterUpgradeState.Available;
            Toggle.interactable = true;
            _icon.enabled = true;
            _locker.enabled = false;
            _upgradedIcon.enabled = false;
            _level.enabled = true;
            SetVisibleForConnectors(true);
            SetEnabledForConnectors(false);
        }

        /// <summary>
        /// Replaces the level text with the upgraded icon and enables the connectors.
        /// </summary>
        private void UpgradedState()
        {
            _state = ParameterUpgradeState.Upgraded;
            Toggle.interactable = true;
            _icon.enabled = true;
            _locker.enabled = false;
            _upgradedIcon.enabled = true;
            _level.enabled = false;
            SetVisibleForConnectors(true);
            SetEnabledForConnectors(true);
        }

        public void SetVisualSettings(ParametersVisualSettings parametersVisualSettings)
        {
            _parametersVisualSettings = parametersVisualSettings;
            // With no state argument this changes no visuals.
            RefreshState();
        }

        /// <summary>
        /// Shows or hides the whole button together with its connector links. The next state change
        /// can overwrite the connector visibility set here.
        /// </summary>
        public void SetParameterVisible(bool visible)
        {
            gameObject.SetActive(visible);
            SetVisibleForConnectors(visible);
        }

        /// <summary>
        /// The bool argument is not read; Toggle.isOn is checked directly. Turning the toggle off
        /// raises no event but still refreshes the border.
        /// </summary>
        private void ToggleParameter(bool changed)
        {
            if (Toggle.isOn)
            {
                ModuleParameterToggled.Invoke(ParameterType);
            }
            
            RefreshToggledState();
            RefreshState();
        }
        
        private void RefreshToggledState()
        {
            _borders.enabled = Toggle.isOn;
        }
    
        private void RefreshData()
        {
            // Without a bound module or parameter, the label is filled with 0 and 0 (for example
            // "0/0") and the fill bars are left untouched.
            if (_moduleParameter == null || _module == null)
            {
                _level.text = string.Format(_levelMask, 0, 0);
                return;
            }

            // For a fully upgraded module, the active bar is filled completely and the level text
            // keeps its previous value.
            if (_moduleService.IsModuleFullyUpgraded(_module))
            {
                SetFillAmount(1f);
                return;
            }
            
            // The levels count comes from the upgrade settings closest to the module's level,
            // falling back to 1 when none are found. For example, level 3 with LevelsCount 4 gives
            // "3/4" and a fill of 0.75; the float cast keeps the division from truncating to 0.
            var settingsForCurrentModuleLevel = SettingsForModuleLevel.GetClosestSettings(_moduleParameter.Settings.Upgrade.SettingsForModuleLevels, _module.Level);
            var levelsCount = settingsForCurrentModuleLevel?.LevelsCount ?? 1;
            var level = _moduleParameter.Level;
            
            _level.text = string.Format(_levelMask, level, levelsCount);
            SetFillAmount((float) level / levelsCount);
        }

        /// <summary>
        /// The default UpgradesNotExists has no case below, so calls without a state change no
        /// visuals.
        /// </summary>
        private void RefreshState(ParameterUpgradeState state = ParameterUpgradeState.UpgradesNotExists)
        {
            // Right after a module switch, an incoming state equal to the current one is skipped.
            // _moduleChanged then stays true until a different state arrives.
            if (_moduleChanged && _state == state)
            {
                return;
            }
            
            var disabledBackgroundColor = _parametersVisualSettings.BackgroundDisabledColor;
            var disabledIconColor = _parametersVisualSettings.DisabledColor;
            // Specific parameters use the specific palette and others the general one. Locked and
            // Unavailable use the disabled colors instead.
            var color = _isSpecific ? _parametersVisualSettings.SpecificColor : _parametersVisualSettings.GeneralColor;
            var inactiveColor = _isSpecific ? _parametersVisualSettings.SpecificInactiveColor : _parametersVisualSettings.GeneralInactiveColor;
            
            switch (state)
            {
                case ParameterUpgradeState.Available:
                    AvailableState();
                    _icon.color = color;
                    _upgradedIcon.color = color;
                    _backgroundActive.color = color;
                    _backgroundInactive.color = inactiveColor;
                    break;
                case ParameterUpgradeState.Locked:
                    LockedState();
                    _icon.color = disabledIconColor;
                    _upgradedIcon.color = disabledIconColor;
                    _backgroundActive.color = disabledBackgroundColor;
                    _backgroundInactive.color = disabledBackgroundColor;
                    break;
                case ParameterUpgradeState.Upgraded:
                    UpgradedState();
                    _icon.color = color;
                    _upgradedIcon.color = color;
                    _backgroundActive.color = color;
                    _backgroundInactive.color = inactiveColor;
                    break;
                case ParameterUpgradeState.Unavailable:
                    UnavailableState();
                    _icon.color = disabledIconColor;
                    _upgradedIcon.color = disabledIconColor;
                    _backgroundActive.color = disabledBackgroundColor;
                    _backgroundInactive.color = disabledBackgroundColor;
                    break;
            }

            _moduleChanged = false;
        }

        private void SetEnabledForConnectors(bool enable)
        {
            foreach (var connector in _connectors)
            {
                // Each connector in the list gets the same call, keyed by this panel's position
                // among its siblings.
                connector.SetEnabled(transform.GetSiblingIndex(), enable);
            }
        }
        
        private void SetVisibleForConnectors(bool visible)
        {
            foreach (var connector in _connectors)
            {
                connector.SetConnectorVisible(transform.GetSiblingIndex(), visible);
            }
        }
    }
}
