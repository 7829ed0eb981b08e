/*
 * Shows, for one module parameter, either a localized status line or, when that parameter can be
 * upgraded, its icon, title, current value and next-level value with a colored direction
 * indicator. SetModule supplies the module and data provider and must run before
 * SetModuleParameterData, which resolves the parameter, its visual settings and its upgrade state
 * through ModuleService. RefreshStatus decides which of the two views is active, and icon, title
 * and values are rebuilt only while the upgrade view is up. ModuleService's parameter-change event
 * keeps the cached state current and re-runs the status check only when that state actually
 * changes.
 */
using Data.Modules;
using Modules;
using ShipBuilding.Modules;
using UI.Icons;
using UI.ModuleInfo;
using UI.ModuleInfo.ParametersDataProviders;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.ModuleParameterUpgrade
{
	public class ModuleParameterNextLevelPanel : MonoBehaviour
	{
		[SerializeField]
		private Color _lockedColor;

		[SerializeField]
		private Color _unavailableColor;

		[SerializeField]
		private Color _upgradedColor;

		[SerializeField]
		private Color _moduleUpgradeColor;

		[SerializeField]
		private Color _moduleUpgradedColor;

		[SerializeField]
		private Color _parameterFullyUpgradedColor;

		[SerializeField]
		private Text _status;

		[SerializeField]
		private GameObject _parameterUpgradeAvailableRoot;

		[SerializeField]
		private Image _icon;

		[SerializeField]
		private Text _title;

		[SerializeField]
		private Text _value;

		[SerializeField]
		private GameObject _nextValueRoot;

		[SerializeField]
		private Image _changesIndicator;

		[SerializeField]
		private Text _nextLevelValue;

		[SerializeField]
		private string _lockedStatusId = "%PARAMETER_UPGRADE_LOCKED%";

		[SerializeField]
		private string _unavailableStatusId = "%PARAMETER_UPGRADE_UNAVAILABLE%";

		[SerializeField]
		private string _upgradedStatusId = "%PARAMETER_UPGRADED%";

		[SerializeField]
		private string _moduleUpgradeStatusId = "%MODULE_UPGRADE_AVAILABLE%";

		[SerializeField]
		private string _moduleUpgradedStatusId = "%MODULE_FULLY_UPGRADED%";

		[SerializeField]
		private string _parameterFullyUpgradedStatusId = "%PARAMETER_FULLY_UPGRADED%";

		[Inject]
		private readonly ModuleService _moduleService;

		[Inject]
		private readonly Localizer _localizer;

		[Inject]
		private readonly ImageFactory _imageFactory;

		/// <summary>
		/// Indicator color read from the prefab in Awake, before any tinting; used whenever the
		/// formatter supplies no diff color.
		/// </summary>
		private Color _defaultIndicatorColor;

		private ModuleParameter _moduleParameter;

		private ModuleParameterVisualData _moduleParameterVisualData;

		private ModuleParameterVisualSettings _moduleParameterVisualSettings;

		private Module _module;

		private ModuleParameterDataFormatter _moduleParameterDataFormatter;

		private ModuleParameterType _moduleParameterType;

		private IParametersDataProvider _parametersDataProvider;

		private ParametersVisualSettings _parametersVisualSettings;

		/// <summary>
		/// Upgrade state last fetched in SetModuleParameterData or pushed by
		/// ModuleParameterChanged; RefreshStatus reads this instead of asking the service.
		/// </summary>
		private ParameterUpgradeState _currentParameterState;

		private void Awake()
		{
			_defaultIndicatorColor = _changesIndicator.color;
			// Subscribed for the object's whole lifetime and removed in OnDestroy, so events are
			// handled even while the panel is inactive.
			_moduleService.ModuleParameterChanged += OnModuleParameterChanged;
		}

		private void OnDestroy()
		{
			_moduleService.ModuleParameterChanged -= OnModuleParameterChanged;
		}

		public void SetModule(Module module, IParametersDataProvider parametersDataProvider)
		{
			_module = module;
			_parametersDataProvider = parametersDataProvider;
			// _moduleParameter still holds whatever SetModuleParameterData last resolved, so these
			// refreshes use that parameter until it is called again.
			RefreshStatus();
			RefreshValues();
		}

		public void SetParametersVisualSettings(ParametersVisualSettings parametersVisualSettings)
		{
			_parametersVisualSettings = parametersVisualSettings;
		}

		public void RefreshStatus()
		{
			// Module-level states come first: when the module is fully upgraded or its own upgrade
			// is available, the parameter state is not consulted.
			if (_moduleService.IsModuleFullyUpgraded(_module))
			{
				_status.text = _localizer.Convert(_moduleUpgradedStatusId);
				_status.color = _moduleUpgradedColor;
			}
			else if (_moduleService.IsModuleUpgradeAvailable(_module))
			{
				_status.text = _localizer.Convert(_moduleUpgradeStatusId);
				_status.color = _moduleUpgradeColor;
			}
			else
			{
				UpgradeSettings upgradeSettings = _moduleParameter?.Settings?.Upgrade;
				if (upgradeSettings == null)
				{
					// Returns before the final visibility lines, so a parameter without upgrade
					// settings leaves status and upgrade view exactly as they were.
					return;
				}
				if (_moduleParameter.IsParameterFullyUpgraded())
				{
					_status.text = _localizer.Convert(_parameterFullyUpgradedStatusId);
					_status.color = _parameterFullyUpgradedColor;
				}
				switch (_currentParameterState)
				{
				case ParameterUpgradeState.Unavailable:
					_status.text = _localizer.Convert(_unavailableStatusId, upgradeSettings.RequiredModuleLevel);
					_status.color = _unavailableColor;
					break;
				case ParameterUpgradeState.Locked:
					_status.text = _localizer.Convert(_lockedStatusId);
					_status.color = _lockedColor;
					break;
				case ParameterUpgradeState.Available:
					// Available is the only state that shows the upgrade view; returning here
					// keeps the two lines at the end from switching it off again.
					_status.gameObject.SetActive(value: false);
					_parameterUpgradeAvailableRoot.SetActive(value: true);
					return;
				case ParameterUpgradeState.Upgraded:
					_status.text = _localizer.Convert(_upgradedStatusId);
					_status.color = _upgradedColor;
					break;
				}
			}
			// Reached by every path except the two early returns: status shown, upgrade view
			// hidden.
			_status.gameObject.SetActive(value: true);
			_parameterUpgradeAvailableRoot.SetActive(value: false);
		}

		public void SetModuleParameterData(ModuleParameterVisualData moduleParameterVisualData)
		{
			_moduleParameterVisualData = moduleParameterVisualData;
			_moduleParameterType = _moduleParameterVisualData.ParameterType;
			// Both lookups rely on _parametersDataProvider and _module, so SetModule must have
			// been called first.
			_moduleParameterVisualSettings = _parametersDataProvider.GetParameterVisualSettings(_moduleParameterType);
			_moduleParameter = _module.GetModuleParameter(_moduleParameterType);
			_currentParameterState = _moduleService.GetParameterUpgradeState(_module, _moduleParameterType);
			RefreshStatus();
			// activeSelf reflects what RefreshStatus just decided, so icon, title and values are
			// only rebuilt when this parameter shows the upgrade view.
			if (_parameterUpgradeAvailableRoot.activeSelf)
			{
				RefreshParameterInfo();
				RefreshValues();
			}
		}

		public void SetModuleParameterDataFormatter(ModuleParameterDataFormatter moduleParameterDataFormatter)
		{
			_moduleParameterDataFormatter = moduleParameterDataFormatter;
			RefreshValues();
		}

		private void OnModuleParameterChanged(ModuleService.ModuleParameterChangedArgs args)
		{
			// Ignores events for other modules and for other parameter types of this module.
			if (!(_module.ModuleKey != args.ModuleKey) && args.ParameterType == _moduleParameterType)
			{
				bool stateChanged = !(_currentParameterState == args.ParameterState);
				_currentParameterState = args.ParameterState;
				// Only the status is refreshed here; icon, title and values keep their previous
				// content.
				if (stateChanged)
				{
					RefreshStatus();
				}
			}
		}

		private void RefreshParameterInfo()
		{
			_icon.sprite = _imageFactory.GetParameterIcon(_moduleParameterVisualSettings.IconId);
			_icon.color = (_moduleParameterVisualSettings.IsSpecific ? _parametersVisualSettings.SpecificColor : _parametersVisualSettings.GeneralColor);
			_title.text = _localizer.Convert(_moduleParameterVisualSettings.TitleKey);
			_title.color = (_moduleParameterVisualSettings.IsSpecific ? _parametersVisualSettings.SpecificColor : _parametersVisualSettings.GeneralColor);
		}

		private void RefreshValues()
		{
			// The next-value block hides when the module lacks this parameter; with a parameter
			// but no formatter yet it shows without its text being updated.
			_nextValueRoot.SetActive(_moduleParameter != null);
			if (_moduleParameter != null && _moduleParameterDataFormatter != null)
			{
				// ParameterFormat, when present, maps raw values to displayed ones before they are
				// compared; otherwise the raw values are compared.
				float nextValue = _moduleParameterVisualSettings.ParameterFormat?.Invoke(_module, _moduleParameter.NextLevelValue) ?? _moduleParameter.NextLevelValue;
				float currentValue = _moduleParameterVisualSettings.ParameterFormat?.Invoke(_module, _moduleParameter.Value) ?? _moduleParameter.Value;
				// A zero difference counts as an increase, so an unchanged value is shown as
				// positive unless the meaning is inverted.
				bool isIncrease = nextValue - currentValue >= 0f;
				// For parameters where lower is better: current 10 and next 8 give isIncrease
				// false, and with InvertedDiffMeaning isPositive becomes true.
				bool isPositive = (_moduleParameterVisualSettings.InvertedDiffMeaning ? (!isIncrease) : isIncrease);
				Color? color = (isPositive ? _moduleParameterDataFormatter.PositiveDiffColor : _moduleParameterDataFormatter.NegativeDiffColor);
				_nextLevelValue.color = color ?? _defaultIndicatorColor;
				_changesIndicator.color = color ?? _defaultIndicatorColor;
				// Mirrors the indicator's Y scale so it points down for a negative change.
				_changesIndicator.transform.localScale = new Vector3(1f, isPositive ? 1 : (-1), 1f);
				_value.text = _moduleParameterDataFormatter.ApplyFormat(_moduleParameter.Value, _module, _moduleParameterVisualSettings);
				_nextLevelValue.text = _moduleParameterDataFormatter.ApplyFormat(_moduleParameter.NextLevelValue, _module, _moduleParameterVisualSettings, color ?? _defaultIndicatorColor);
			}
		}
	}
}
