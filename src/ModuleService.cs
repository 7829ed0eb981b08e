/*
 * Answers module upgrade questions from the player's saved data and the module settings, sends
 * upgrade requests to the server, and republishes the results as events. Results arrive through
 * EventManager purchase events that the constructor subscribes to. A successful one raises
 * ModuleChanged and then RefreshParameters, which raises ModuleParameterChanged once for each
 * upgradable parameter. Parameter states come from a recursive, memoized walk over each
 * parameter's required parameter, so a parameter stays Locked until its prerequisite is done.
 * Every event starts with an empty handler, so Invoke needs no null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Data.ModuleSettings;
using Data.Modules;
using UI.ModuleInfo;
using Zenject;

public class ModuleService
{
    public const string NotEnoughSchemes = "%NOT_ENOUGH_SCHEMES%";

    public struct ModuleParameterChangedArgs
    {
        public string ModuleKey { get; }
        public ModuleParameterType ParameterType { get; }
        public ParameterUpgradeState ParameterState { get; }

        public ModuleParameterChangedArgs(string moduleKey, ModuleParameterType parameterType, ParameterUpgradeState parameterState)
        {
            ModuleKey = moduleKey;
            ParameterType = parameterType;
            ParameterState = parameterState;
        }
    }

    public event Action<ModuleParameterChangedArgs> ModuleParameterChanged = moduleParameterChangedArgs => { };
    public event Action<ShipBuilding.Modules.Module> ErrorOccurredOnParameterUpgrade = module => { };
    public event Action<ShipBuilding.Modules.Module> ModuleChanged = module => { };

    public struct ParameterUpgradeStartedArgs
    {
        public ShipBuilding.Modules.Module Module { get; }
        public ModuleParameterType ParameterType { get; }

        public ParameterUpgradeStartedArgs(ShipBuilding.Modules.Module module, ModuleParameterType parameterType)
        {
            Module = module;
            ParameterType = parameterType;
        }
    }

    public struct ParameterUpgradeResultTakenArgs
    {
        public bool Success { get; }

        public ParameterUpgradeResultTakenArgs(bool success)
        {
            Success = success;
        }
    }

    public event Action<ParameterUpgradeStartedArgs> ParameterUpgradeStarted = parameterUpgradeStartedArgs => { };
    public event Action<ParameterUpgradeResultTakenArgs> ParameterUpgradeResultTaken = parameterUpgradeResultTakenArgs => { };

    [Inject] private readonly Services.BoosterService _boosterService;
    [Inject] private ServerManager _serverManager;
    [Inject] private Settings _settings;
    [Inject] private Data.PlayerData _playerData;
    [Inject] private Data.ModuleDatabase _moduleDatabase;

    /// <summary>
    /// Both gates compare the player's level with a settings threshold, and reaching the threshold
    /// exactly is enough.
    /// </summary>
    public bool CanShowModuleUpgrades => _settings.RequiredPlayerLevelToShowModuleUpgrades <= _playerData.PlayerLevel;
    public bool CanUpgradeModules => _settings.RequiredPlayerLevelToUpgradeModules <= _playerData.PlayerLevel;

    public ModuleService()
    {
        EventManager.Attach<Events.Purchase.ModuleParameterUpgradeEvent>(OnModuleParameterUpgraded);
        EventManager.Attach<Events.Purchase.ModuleUpgradeEvent>(OnModuleUpgraded);
    }

    public bool IsModuleFullyUpgraded(string moduleKey)
    {
        var modulePrefab = _moduleDatabase.GetModulePrefab(moduleKey);
        // FirstOrDefault yields null when the player has no saved entry for the module; the
        // overload then falls back to the prefab's own level.
        var moduleData = _playerData.ModulesData.Modules.FirstOrDefault(x => x.ModuleId == moduleKey);
        return IsModuleFullyUpgraded(modulePrefab, moduleData);
    }

    public bool IsModuleFullyUpgraded(ShipBuilding.Modules.Module module, ModuleData moduleData = null)
    {
        var maxModuleLevel = module.UpgradeSettingsList.Max(x => x.ModuleLevel);
        var allParametersUpgraded = module.GetUpgradableParameters().All(x =>
            x.IsParameterFullyUpgraded(moduleData));
        
        // Fully upgraded means a level above the highest ModuleLevel in UpgradeSettingsList and
        // every upgradable parameter fully upgraded: with a highest level of 5, level 6 qualifies
        // and level 5 does not.
        return (moduleData?.Level ?? module.Level) > maxModuleLevel && allParametersUpgraded;
    }

    public bool IsModuleUpgradeAvailable(string moduleKey)
    {
        var modulePrefab = _moduleDatabase.GetModulePrefab(moduleKey);
        var moduleData = _playerData.ModulesData.Modules.FirstOrDefault(x => x.ModuleId == moduleKey);
        return IsModuleUpgradeAvailable(modulePrefab, moduleData);
    }

    public bool IsModuleUpgradeAvailable(ShipBuilding.Modules.Module module, ModuleData moduleData = null)
    {
        var parametersData = module.CreateParametersDataProvider().GetAllParametersData();
        parametersData.RemoveAll(x => x.ParameterType == ModuleParameterType.None);
        
        var moduleLevel = moduleData?.Level ?? module.Level;
        // True when every parameter whose required module level has been reached counts as
        // upgraded; when no parameter qualifies, All returns true.
        return module.GetUpgradableParameters()
            .Where(x => x.IsRequiredModuleLevelAvailable(moduleLevel)).All(x => x.IsParameterUpgraded(moduleData));
    }

    public ParameterUpgradeState GetParameterUpgradeState(ShipBuilding.Modules.Module module, ModuleParameterType parameterType)
    {
        var upgradableParameters = module.GetUpgradableParameters();
        // Each public call starts with an empty memo, so nothing is cached between calls;
        // ToDictionary throws if two parameters share a type.
        return GetParameterUpgradeStateInternal(module, parameterType,
            upgradableParameters.ToDictionary(x => x.Type, x => x),
            new Dictionary<ModuleParameterType, ParameterUpgradeState>());
    }

    public void UpgradeParameter(ShipBuilding.Modules.Module module, ModuleParameterType parameterType)
    {
        // Listeners hear of the start before the request goes out. The booster IDs are copied into
        // a list at this point, and the request also receives ClearSelectedBoosters and a callback
        // that raises ErrorOccurredOnParameterUpgrade.
        ParameterUpgradeStarted.Invoke(new ParameterUpgradeStartedArgs(module, parameterType));
        _serverManager.Send(new Server.Request.UpgradeModuleParameterRequest(module, parameterType, _boosterService.SelectedBoosters.Select(booster=>booster.Id).ToList(),
                _boosterService.ClearSelectedBoosters, () => { ErrorOccurredOnParameterUpgrade.Invoke(module); }));
    }

    public void UpgradeModule(ShipBuilding.Modules.Module module)
    {
        _serverManager.Send(new Server.Request.UpgradeModuleRequest(module));
    }

    public void RefreshParameters(ShipBuilding.Modules.Module module)
    {
        var upgradableParameters = module.GetUpgradableParameters().ToDictionary(x => x.Type, x => x);
        // One memo is shared across the whole loop, so a prerequisite already reached through
        // recursion is reused when the loop gets to it.
        var alreadyKnownStates = new Dictionary<ModuleParameterType, ParameterUpgradeState>();

        foreach (var parameterType in upgradableParameters.Keys)
        {
            var upgradableParameter = upgradableParameters[parameterType];
            var parameterState =
                GetParameterUpgradeStateInternal(module, upgradableParameter.Type, upgradableParameters, alreadyKnownStates);
            ModuleParameterChanged.Invoke(new ModuleParameterChangedArgs(module.ModuleKey, upgradableParameter.Type, parameterState));
        }
    }

    private ParameterUpgradeState GetParameterUpgradeStateInternal(ShipBuilding.Modules.Module module,
        ModuleParameterType moduleParameterType, IDictionary<ModuleParameterType, Modules.ModuleParameter> upgradableParameters, IDictionary<ModuleParameterType, ParameterUpgradeState> alreadyKnownStates)
    {
        // A memo hit returns at once; the Upgraded and Unavailable shortcuts below return without
        // storing anything.
        if (alreadyKnownStates.ContainsKey(moduleParameterType))
            return alreadyKnownStates[moduleParameterType];

        // This check passes no saved data, so module.Level decides.
        if (IsModuleFullyUpgraded(module))
            return ParameterUpgradeState.Upgraded;

        var parameter = module.GetModuleParameter(moduleParameterType);

        // A parameter without upgrade settings counts as a setup error and throws instead of
        // yielding a state.
        var parameterSettings = parameter.Settings.Upgrade ??
                                throw new Exception($"Upgrade settings for parameter {moduleParameterType} " +
                                                    $"in module {module.ModuleKey} not exists");

        if (!parameter.IsRequiredModuleLevelAvailable(module.Level))
            return ParameterUpgradeState.Unavailable;

        var parameterState = ParameterUpgradeState.UpgradesNotExists;
        var currentLevel = parameter.Level;
        // The number of levels comes from the settings closest to the current module level, or 0
        // if there are none: level 2 of 3 gives Available, 3 of 3 gives Upgraded, and with no
        // settings any non-negative level gives Upgraded.
        var maxLevel = SettingsForModuleLevel.GetClosestSettings(parameter.Settings.Upgrade.SettingsForModuleLevels, module.Level)?.LevelsCount ?? 0;

        // The two checks are complementary, so Available or Upgraded always replaces the
        // UpgradesNotExists default.
        if (currentLevel < maxLevel)
            parameterState = ParameterUpgradeState.Available;

        if (currentLevel >= maxLevel)
            parameterState = ParameterUpgradeState.Upgraded;

        var requiredParameterType = parameterSettings.RequiredParameterType;
        // A prerequisite counts only when its type is set and present among the upgradable
        // parameters; otherwise it is ignored.
        var requiredParameter = requiredParameterType != ModuleParameterType.None
            ? upgradableParameters.ContainsKey(requiredParameterType)
                ? upgradableParameters[requiredParameterType]
                : null
            : null;

        if (requiredParameter != null)
        {
            // The prerequisite's state is computed and stored first. Requirements must not loop
            // back on themselves, because a recursive call stores nothing until it returns.
            var requiredParameterState = alreadyKnownStates.ContainsKey(requiredParameterType)
                ? alreadyKnownStates[requiredParameterType]
                : GetParameterUpgradeStateInternal(module, requiredParameterType, upgradableParameters,
                    alreadyKnownStates);

            // A parameter is Locked while its prerequisite is Locked, has no upgrades, or is still
            // Available; an Upgraded or Unavailable prerequisite leaves the state unchanged. For
            // example, if B requires A and A is Available, B is Locked.
            if (requiredParameterState is ParameterUpgradeState.Locked or ParameterUpgradeState.UpgradesNotExists
                or ParameterUpgradeState.Available)
                parameterState = ParameterUpgradeState.Locked;
        }

        alreadyKnownStates.Add(moduleParameterType, parameterState);

        return parameterState;
    }

    private void OnModuleParameterUpgraded(Events.Purchase.ModuleParameterUpgradeEvent evnt)
    {
        var module = evnt.Module;

        // The result is reported whether or not the upgrade succeeded; only success goes on to
        // ModuleChanged and the parameter refresh.
        ParameterUpgradeResultTaken.Invoke(new ParameterUpgradeResultTakenArgs(evnt.ParameterUpgraded));

        if (!evnt.ParameterUpgraded)
            return;

        ModuleChanged.Invoke(module);

        RefreshParameters(module);
    }

    private void OnModuleUpgraded(Events.Purchase.ModuleUpgradeEvent evnt)
    {
        var module = evnt.Module;
        // A module level change can shift every parameter's state, so all parameters are
        // republished.
        ModuleChanged.Invoke(module);
        RefreshParameters(module);
    }
}
