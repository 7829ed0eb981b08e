/*
 * Shows one module's price, name, description, icon, category, power usage and size, plus a
 * generated list of parameter panels, with buy and upgrade actions. Awake builds a shared value
 * formatter and two panel formats from the serialized colours and font sizes, then hooks up both
 * buttons. SetModule stores the module, creates its parameter data provider and rebuilds all
 * content using those formats. Buy sends a tech unlock request and upgrade opens the upgrades
 * popup; both then close this popup. SetActiveStateOfUpgradeButton reads _module, so it needs
 * SetModule first.
 */
using System;
using Data;
using JetBrains.Annotations;
using ShipBuilding.Modules;
using UI.Labels;
using UI.ModuleInfo;
using UI.ModuleInfo.ParametersDataProviders;
using UI.TechTree;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;
using Module = ShipBuilding.Modules.Module;

namespace UI.Popup
{

  public class ModuleInfoPopup : Popup
  {

    [SerializeField]
    private Color _generalParameterIconColor;
    [SerializeField]
    private Color _generalParameterTitleColor;
    [SerializeField]
    private Color _generalParameterValueColor;
    [SerializeField]
    private Color _specificParameterIconColor;
    [SerializeField]
    private Color _specificParameterTitleColor;
    [SerializeField]
    private Color _specificParameterValueColor;
    [SerializeField]
    private Color _positiveValuesDiffColor;
    [SerializeField]
    private Color _negativeValuesDiffColor;
    [SerializeField]
    private int _parameterDiffStringFontSize;
    [SerializeField]
    private int _parameterValueUnitsFontSize;
    [SerializeField]
    private int _powerUsageFontSizeWhenHasDiffWithParent;
    [SerializeField]
    private Button _buyButton = null;
    [SerializeField]
    private Button _upgradeButton = null;
    [SerializeField]
    private Text _price = null;
    [SerializeField]
    private Text _name = null;
    [SerializeField]
    private Text _description = null;
    [SerializeField]
    private GameObject _descriptionPanel = null;
    [SerializeField]
    private Image _icon = null;
    [SerializeField]
    private ModuleModificationLabel _modificationLabel = null;
    [SerializeField]
    private Image _moduleTypeIcon = null;
    [SerializeField]
    private Text _moduleType = null;
    [SerializeField]
    private ModuleParameterPanel _powerUsage = null;
    [SerializeField]
    private ModuleSizePanel _sizePanel = null;
    [SerializeField]
    private GameObject _parameterPanelPrefab = null;
    [SerializeField]
    private Transform _generalParameterContainer = null;
    [SerializeField]
    private Transform _specificParameterContainer = null;

    [Inject]
    private readonly DiContainer _diContainer = null;
    [Inject]
    private readonly Localizer _localizer = null;
    [Inject]
    private readonly ModuleDatabase _moduleDatabase = null;
    [Inject]
    private readonly FirstTimeFlow _firstTimeFlow = null;
    [Inject]
    private readonly PlayerData _playerData = null;
    [Inject]
    private readonly PopupManager _popupManager = null;
    [Inject]
    private readonly Settings _settings = null;
    [Inject]
    private readonly ModuleService _moduleService = null;

    /// <summary>
    /// The general and specific formats carry the serialized icon, title and value colours for the
    /// two parameter groups; they are built in Awake.
    /// </summary>
    private ModuleParameterPanelFormat _generalParameterPanelFormat = null;
    private ModuleParameterPanelFormat _specificParameterPanelFormat = null;
    /// <summary>
    /// Shared by every generated parameter panel. Power usage gets its own formatter that copies
    /// only the two diff colours.
    /// </summary>
    private ModuleParameterDataFormatter _moduleParameterDataFormatter;
    private Module _module;
    /// <summary>
    /// Created from the module in SetModule and read when the parameter panels are filled.
    /// </summary>
    private IParametersDataProvider _parametersDataProvider;



    public void SetModule(Module module)
    {
      _module = module;
      // A new provider is made for each module, so the parameter list always matches the module
      // being shown.
      _parametersDataProvider = _module.CreateParametersDataProvider();

      UpdateContent();
    }



    public void SetActiveStateOfBuyButton(bool state)
    {
      _buyButton.gameObject.SetActive(state);
    }

    public void SetActiveStateOfUpgradeButton(bool showModuleUpgrade = false)
    {
      // All five checks must pass. For example, a module with no upgradable parameters keeps the
      // button hidden even when showModuleUpgrade is true. The same happens while the first-time
      // flow is not complete or the module's tech is still locked.
      var isShow = showModuleUpgrade && _moduleService.CanShowModuleUpgrades
        && _module.GetUpgradableParameters().Count != 0 && _firstTimeFlow.IsCompleted()
        && _playerData.IsTechUnlocked(_module.name);
      _upgradeButton.gameObject.SetActive(isShow);
    }

    /// <summary>
    /// UpdateContent reads the formatter and both panel formats, so this setup must have run before
    /// SetModule.
    /// </summary>
    private void Awake()
    {
      _moduleParameterDataFormatter = _diContainer.Instantiate<ModuleParameterDataFormatter>();
      // With a diff font size of 20, ParentValueFormat becomes "{0} <size=20>({1}{2})</size>".
      // That rich text draws the bracketed part after the value in the smaller size; the units
      // format works the same way.
      _moduleParameterDataFormatter.ParentValueFormat = "{0} <size=" + _parameterDiffStringFontSize + ">({1}{2})</size>";
      _moduleParameterDataFormatter.ValueUnitsFormat = "{0} <size=" + _parameterValueUnitsFontSize + ">{1}</size>";
      _moduleParameterDataFormatter.PositiveDiffColor = _positiveValuesDiffColor;
      _moduleParameterDataFormatter.NegativeDiffColor = _negativeValuesDiffColor;

      _generalParameterPanelFormat = new ModuleParameterPanelFormat()
      {
        IconColor = _generalParameterIconColor,
        TitleColor = _generalParameterTitleColor,
        ValueColor = _generalParameterValueColor,
      };

      _specificParameterPanelFormat = new ModuleParameterPanelFormat()
      {
        IconColor = _specificParameterIconColor,
        TitleColor = _specificParameterTitleColor,
        ValueColor = _specificParameterValueColor,
      };

      _buyButton.onClick.AddListener(OnBuyButtonClick);
      _upgradeButton.onClick.AddListener(OnUpgradeButtonClick);
    }

    private void OnBuyButtonClick()
    {
      EventManager.Send(new TechUnlockRequest(_module));
      Close();
    }

    private void OnUpgradeButtonClick()
    {
      _popupManager.ShowModuleUpgrades(_module);
      Close();
    }

    private void UpdateContent()
    {
      _price.text = TextNumberDotDivider.Convert(_module.Cost.ToString());
      _name.text = _localizer.Convert(_module.ModuleName);
      UpdateDescription();
      UpdateIcon();
      UpdateModuleTypeInfo();
      UpdatePowerUsage();
      UpdateSizePanel();
      UpdateParameters();
    }

    private void UpdateDescription()
    {
      var description = _localizer.Convert(_module.Description);
      _description.text = description;
      // The panel is hidden when the localized description is null or empty, so no empty box is
      // shown.
      _descriptionPanel.SetActive(string.IsNullOrEmpty(description) == false);
    }

    private void UpdateIcon()
    {
      _icon.sprite = _module.Icon;
      _modificationLabel.SetModule(_module);
    }

    private void UpdateModuleTypeInfo()
    {
      // The sprite comes from the ModuleDatabase singleton instance, while the name key comes from
      // the injected database.
      _moduleTypeIcon.sprite = CustomScriptableObject<ModuleDatabase>.Instance.GetCategorySprite(_module.Category);
      _moduleType.text = _localizer.Convert(_moduleDatabase.GetCategoryName(_module.Category)).ToUpper();
    }

    private void UpdatePowerUsage()
    {
      // ParentValue stays null when the module has no parent, so the data then has no parent value
      // to compare with.
      var parent = _module.Parent;
      var powerUsageData = new ModuleParameterVisualData
      {
        Value = _module.PowerUsage,
        ParentValue = (parent != null) ? parent.PowerUsage : (float?) null
      };

      // The larger font size is applied only when HasDiffWithParentValue is true; otherwise this
      // method leaves the panel's size as it is.
      if (powerUsageData.HasDiffWithParentValue())
      {
        _powerUsage.SetValueFontSize(_powerUsageFontSizeWhenHasDiffWithParent);
      }

      _powerUsage.SetModuleParameterData(_module, powerUsageData, new ModuleParameterVisualSettings
      {
        IconId = "PowerUsage",
        InvertedDiffMeaning = true,
        TitleKey = "%POWER_USE%",
      }, new ModuleParameterDataFormatter()
      {
        ParentValueFormat = "{0}\n({1}{2})",
        PositiveDiffColor = _moduleParameterDataFormatter.PositiveDiffColor,
        NegativeDiffColor = _moduleParameterDataFormatter.NegativeDiffColor,
      }, _generalParameterPanelFormat);
    }

    private void UpdateSizePanel()
    {
      var size = _module.GetSize();
      _sizePanel.SetSize(size.x, size.y);
    }

    private void UpdateParameters()
    {
      // Both containers are cleared before filling, so showing another module does not stack its
      // panels onto the previous ones.
      _generalParameterContainer.ClearChildren();
      _specificParameterContainer.ClearChildren();
      FillParameterContainer();
    }

    private void FillParameterContainer()
    {
      var infoParameters = _parametersDataProvider.GetInfoParametersData();
      foreach (var parameterVisualData in infoParameters)
      {
        // IsSpecific picks both the container and the matching colour format, so each parameter
        // lands in exactly one of the two groups.
        var parameterVisualSettings = _parametersDataProvider.GetParameterVisualSettings(parameterVisualData.ParameterType);
        var container = parameterVisualSettings.IsSpecific ? _specificParameterContainer : _generalParameterContainer;
        var panelFormat = parameterVisualSettings.IsSpecific ? _specificParameterPanelFormat : _generalParameterPanelFormat;
        CreateParameterPanel(parameterVisualData, parameterVisualSettings, container, panelFormat);
      }
    }

    private void CreateParameterPanel(ModuleParameterVisualData parameterVisualData, ModuleParameterVisualSettings parameterVisualSettings, Transform container, ModuleParameterPanelFormat panelFormat)
    {
      // Creating the panel through the DI container fills the panel's injected fields, which a
      // plain Instantiate would leave empty.
      var panel = _diContainer.InstantiatePrefabForComponent<ModuleParameterPanel>(_parameterPanelPrefab, container);
      // The panel is renamed only when IconId is set; otherwise it keeps the name it was
      // instantiated with.
      if (string.IsNullOrEmpty(parameterVisualSettings.IconId) == false)
      {
        panel.name = parameterVisualSettings.IconId;
      }
      panel.SetModuleParameterData(_module, parameterVisualData, parameterVisualSettings, _moduleParameterDataFormatter, panelFormat);
    }
  }
}
