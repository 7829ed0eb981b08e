/*
 * Drives the parameter-upgrade scheme of one module: a fixed list of per-parameter upgrade panels,
 * the connectors between them and an animated module icon. SetModule resets connectors and icon
 * effects, rebuilds the cached parameter visual data, assigns upgradable parameters to panels in
 * scheme order and then asks ModuleService to refresh the module's parameters. A panel toggle
 * becomes a ModuleParameterPicked event carrying that parameter's visual data. ModuleService
 * module changes reload the module's data from PlayerData, and connector enable changes
 * re-evaluate whether the icon shows the upgrade indicator and outline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Modules;
using DG.Tweening;
using Modules;
using ShipBuilding.Modules;
using UI.Icons;
using UI.ModuleInfo;
using UI.ModuleInfo.ParametersDataProviders;
using UnityEngine;
using Zenject;

namespace UI.ModuleParameterUpgrade
{
	public class ModuleParametersUpgradePanel : MonoBehaviour
	{
		/// <summary>
		/// Starts as an empty delegate so PickParameter can invoke it without a null check when
		/// nobody is subscribed.
		/// </summary>
		public Action<ModuleParameterVisualData> ModuleParameterPicked = delegate
		{
		};

		[SerializeField]
		private float _outlineDuration = 1f;

		[SerializeField]
		private ParameterUpgradeTween _parameterUpgradeTween;

		[SerializeField]
		private ModuleIcon _moduleIcon;

		[SerializeField]
		private GameObject _upgradeIndicator;

		[SerializeField]
		private float _upgradeIndicatorLoopDuration = 1f;

		[SerializeField]
		private Vector3 _upgradeIndicatorVector = new Vector3(0.5f, 0.5f, 0.5f);

		[SerializeField]
		private Transform _moduleOutline;

		[SerializeField]
		private List<ModuleParameterUpgradePanel> _moduleParameters;

		[SerializeField]
		private List<AbstractConnector> _connectors;

		[Inject]
		private readonly DiContainer _diContainer;

		[Inject]
		private readonly PlayerData _playerData;

		[Inject]
		private readonly ModuleService _moduleService;

		/// <summary>
		/// Visual data for every parameter of the current module except ModuleParameterType.None;
		/// rebuilt by SetModule and by each matching ModuleChanged.
		/// </summary>
		private readonly List<ModuleParameterVisualData> _parametersVisualData = new List<ModuleParameterVisualData>();

		private Module _module;

		/// <summary>
		/// Last applied effect flags; RefreshModuleIconEffect compares against them to avoid
		/// restarting tweens when nothing changed.
		/// </summary>
		private bool _isModuleUpgradeAvailable;

		private bool _isModuleFullyUpgraded;

		private void Awake()
		{
			_moduleService.ModuleChanged += ModuleChanged;
			foreach (ModuleParameterUpgradePanel moduleParameter in _moduleParameters)
			{
				moduleParameter.ModuleParameterToggled += ModuleParameterToggled;
				moduleParameter.SetParameterUpgradeTween(_parameterUpgradeTween);
			}
			foreach (AbstractConnector connector in _connectors)
			{
				connector.ConnectorEnableChanged += ConnectorEnableChanged;
			}
		}

		private void OnDestroy()
		{
			_moduleService.ModuleChanged -= ModuleChanged;
			foreach (ModuleParameterUpgradePanel moduleParameter in _moduleParameters)
			{
				moduleParameter.ModuleParameterToggled -= ModuleParameterToggled;
			}
			foreach (AbstractConnector connector in _connectors)
			{
				connector.ConnectorEnableChanged -= ConnectorEnableChanged;
			}
		}

		private void OnDisable()
		{
			// Kills running tweens and clears the flags, so after re-enabling the indicator and
			// outline start hidden and the next refresh re-evaluates them.
			ResetModuleIconEffect();
		}

		public ModuleParameterVisualData GetParameterVisualData(ModuleParameterType moduleParameterType)
		{
			return Enumerable.FirstOrDefault(_parametersVisualData, (ModuleParameterVisualData x) => x.ParameterType == moduleParameterType);
		}

		public void SetModule(Module module, IParametersDataProvider parameterDataProvider = null)
		{
			_module = module;
			_moduleIcon.SetModule(_module);
			foreach (AbstractConnector connector in _connectors)
			{
				connector.Reset();
			}
			ResetModuleIconEffect();
			RefreshModuleParametersData();
			_moduleService.RefreshParameters(module);
		}

		public void SetVisualSettings(ParametersVisualSettings parametersVisualSettings)
		{
			foreach (ModuleParameterUpgradePanel moduleParameter in _moduleParameters)
			{
				moduleParameter.SetVisualSettings(parametersVisualSettings);
			}
		}

		public void SetVisualSettingsForConnectors(AbstractConnector.ConnectorsVisualSettings visualSettings)
		{
			foreach (AbstractConnector connector in _connectors)
			{
				connector.SetConnectorsVisualSettings(visualSettings);
			}
		}

		public void PickFirst()
		{
			// Prefers the first panel that is Available and not yet toggled; otherwise toggles
			// again the first already-toggled panel met before the loop ended, and does nothing if
			// neither exists. Example: toggled Locked then untoggled Available picks the second;
			// untoggled Locked then toggled Available finds no candidate, so the second is toggled
			// again.
			bool pickedAvailable = false;
			ModuleParameterUpgradePanel firstToggledPanel = null;
			foreach (ModuleParameterUpgradePanel moduleParameter in _moduleParameters)
			{
				if (firstToggledPanel == null && moduleParameter.ParameterToggled)
				{
					firstToggledPanel = moduleParameter;
				}
				if (!moduleParameter.ParameterToggled && moduleParameter.State == ParameterUpgradeState.Available)
				{
					pickedAvailable = true;
					moduleParameter.ToggleOn();
					break;
				}
			}
			if (!pickedAvailable && firstToggledPanel != null)
			{
				firstToggledPanel.ToggleOn();
			}
		}

		private void ModuleChanged(Module obj)
		{
			// Reacts only to the module currently shown, which requires SetModule to have run.
			if (obj.ModuleKey == _module.ModuleKey)
			{
				_module.SetModuleData(_playerData.ModulesData.Modules.FirstOrDefault((ModuleData x) => x.ModuleId == _module.ModuleKey));
				// Panels keep their assigned parameter types; only the cached visual data is
				// rebuilt from the reloaded module data.
				RefreshModuleParametersData(configureUpgradePanels: false);
			}
		}

		private void ConnectorEnableChanged(bool enable)
		{
			RefreshModuleIconEffect();
		}

		private void ResetModuleIconEffect()
		{
			_upgradeIndicator.SetActive(value: false);
			_upgradeIndicator.transform.DOKill();
			_upgradeIndicator.transform.localScale = Vector3.one;
			_moduleOutline.DOKill();
			_moduleOutline.localScale = Vector3.zero;
			_isModuleUpgradeAvailable = false;
			_isModuleFullyUpgraded = false;
		}

		private void RefreshModuleIconEffect(bool forced = false)
		{
			_moduleIcon.RefreshModificationText();
			// All over an empty sequence is true, so with no visible connectors only ModuleService
			// decides; a single visible but disabled connector hides the upgrade effect.
			bool isUpgradeAvailable = _moduleService.IsModuleUpgradeAvailable(_module) && _connectors.Where((AbstractConnector x) => x.Visible).All((AbstractConnector x) => x.Enabled);
			bool isFullyUpgraded = _moduleService.IsModuleFullyUpgraded(_module);
			// Unchanged flags skip the rest, so a running indicator loop or outline tween is not
			// restarted.
			if (_isModuleUpgradeAvailable == isUpgradeAvailable && _isModuleFullyUpgraded == isFullyUpgraded)
			{
				return;
			}
			_isModuleFullyUpgraded = isFullyUpgraded;
			_isModuleUpgradeAvailable = isUpgradeAvailable;
			bool showIndicator = _isModuleUpgradeAvailable && !_isModuleFullyUpgraded;
			_upgradeIndicator.SetActive(showIndicator);
			if (showIndicator)
			{
				// Killing first keeps a previous punch tween from stacking with the new one;
				// SetLoops(-1) repeats it until it is killed.
				_upgradeIndicator.transform.DOKill();
				_upgradeIndicator.transform.DOPunchScale(_upgradeIndicatorVector, _upgradeIndicatorLoopDuration, 1).SetLoops(-1).Play();
			}
			else
			{
				_upgradeIndicator.transform.DOKill();
			}
			_moduleOutline.DOKill();
			// The outline shows for an available upgrade and for a fully upgraded module, while
			// the indicator needs an available upgrade on a module not yet fully upgraded.
			float outlineScale = ((_isModuleUpgradeAvailable || _isModuleFullyUpgraded) ? 1f : 0f);
			// forced snaps the outline straight to its target scale instead of tweening over
			// _outlineDuration.
			if (forced)
			{
				_moduleOutline.localScale = Vector3.one * outlineScale;
			}
			else
			{
				_moduleOutline.DOScale(outlineScale, _outlineDuration).Play();
			}
		}

		private void RefreshModuleParametersData(bool configureUpgradePanels = true)
		{
			IParametersDataProvider parametersDataProvider = _module.CreateParametersDataProvider();
			_parametersVisualData.Clear();
			_parametersVisualData.AddRange(parametersDataProvider.GetAllParametersData());
			_parametersVisualData.RemoveAll((ModuleParameterVisualData x) => x.ParameterType == ModuleParameterType.None);
			if (configureUpgradePanels)
			{
				ConfigureUpgradePanels(_module, parametersDataProvider.GetAllVisualSettings());
			}
		}

		private void ModuleParameterToggled(ModuleParameterType parameterType)
		{
			PickParameter(parameterType);
		}

		private void PickParameter(ModuleParameterType parameterType)
		{
			ModuleParameterVisualData parameterVisualData = _parametersVisualData.FirstOrDefault((ModuleParameterVisualData x) => x.ParameterType == parameterType);
			ModuleParameterPicked(parameterVisualData);
		}

		private void ConfigureUpgradePanels(Module module, IReadOnlyDictionary<ModuleParameterType, ModuleParameterVisualSettings> parameterSettingsList)
		{
			List<ModuleParameter> upgradableParameters = module.GetUpgradableParameters();
			// Sorts by OrderInScheme descending because y is compared to x: orders 1, 3, 2 become
			// 3, 2, 1, and panel 0 receives the parameter with order 3.
			upgradableParameters.Sort((ModuleParameter x, ModuleParameter y) => y.Settings.Upgrade.OrderInScheme.CompareTo(x.Settings.Upgrade.OrderInScheme));
			List<ModuleParameterType> parameterTypes = upgradableParameters.Select((ModuleParameter x) => x.Type).ToList();
			for (int i = 0; i < _moduleParameters.Count; i++)
			{
				ModuleParameterUpgradePanel moduleParameterUpgradePanel = _moduleParameters[i];
				// Panels beyond the number of upgradable parameters are hidden; parameters beyond
				// the number of panels get no panel.
				bool hasParameter = i < parameterTypes.Count;
				moduleParameterUpgradePanel.SetParameterVisible(hasParameter);
				if (hasParameter)
				{
					ModuleParameterType moduleParameterType = parameterTypes[i];
					// The dictionary lookup needs visual settings for every upgradable parameter
					// type.
					ModuleParameterVisualSettings visualSettings = parameterSettingsList[moduleParameterType];
					moduleParameterUpgradePanel.ConfigureParameter(module, moduleParameterType, visualSettings);
				}
			}
		}
	}
}
