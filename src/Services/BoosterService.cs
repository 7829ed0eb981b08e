/*
 * Keeps the player's current booster selection, capped per booster type by limits from the
 * injected Settings. It also works out how the selected boosters change a module parameter's
 * upgrade probability, chips price and soft price. Base values come from the parameter's upgrade
 * curves at its LevelWithModule. Each selected booster adds a multiplier and/or increment change
 * on top of that, and the total is rounded and clamped to 100 for probability and to MinimalPrice
 * for prices. Selection changes are reported through the three events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Boosters;
using Data.Modules;
using Zenject;
using UnityEngine;
using ShipBuilding.Modules;

namespace Services
{
    public class BoosterService
    {
        public event Action<BoosterSettings> BoosterSelected;
        public event Action<BoosterSettings> BoosterUnselected;
        public event Action BoosterSelectionCleared;

        /// <summary>
        /// This exposes the backing list itself as a read-only view, so it reflects later
        /// selections and removals.
        /// </summary>
        public IReadOnlyList<BoosterSettings> SelectedBoosters => _selectedBoosters;

        /// <summary>
        /// The lowest chips or soft price that GetModuleParameterUpgradeValue will report, however
        /// strong the boosters are.
        /// </summary>
        private const int MinimalPrice = 1;

        private readonly List<BoosterSettings> _selectedBoosters = new List<BoosterSettings>();

        [Inject]
        private PlayerData _playerData;

        [Inject]
        private Settings _settings;

        /// <summary>
        /// Throws on a duplicate id or when the type's limit is already reached.
        /// CanBoosterBeSelected runs the same two checks without throwing.
        /// </summary>
        public void SelectBooster(BoosterSettings boosterSettings)
        {
            var boosterId = boosterSettings.Id;
            if (IsBoosterSelected(boosterId))
            {
                throw new Exception($"Booster with id {boosterId} is already selected");
            }

            var boosterType = boosterSettings.Type;
            if (IsBoosterSelectionLimitReached(boosterType))
            {
                throw new Exception($"Limit of boosters with type {boosterType} is reached");
            }
            _selectedBoosters.Add(boosterSettings);
            
            BoosterSelected?.Invoke(boosterSettings);
        }

        /// <summary>
        /// An id that is not selected is ignored and raises no event.
        /// </summary>
        public void UnselectBooster(string id)
        {
            var boosterSettings = _selectedBoosters.FirstOrDefault(booster => booster.Id == id);
            if (boosterSettings == null)
            {
                return;
            }

            _selectedBoosters.Remove(boosterSettings);

            BoosterUnselected?.Invoke(boosterSettings);
        }

        public bool IsAnyBoosterSelected(BoosterType type)
        {
            return SelectedBoosters.Count(x => x.Type == type) > 0;
        }

        /// <summary>
        /// BoosterSelectionCleared is raised only when something was actually removed.
        /// </summary>
        public void ClearSelectedBoosters()
        {
            var needToSendEvent = _selectedBoosters.Count > 0;
            
            _selectedBoosters.Clear();

            if (needToSendEvent)
            {
                BoosterSelectionCleared?.Invoke();
            }
        }

        public bool CanBoosterBeSelected(string id, BoosterType type)
        {
            return !IsBoosterSelected(id) && !IsBoosterSelectionLimitReached(type);
        }

        public bool IsBoosterSelected(string id)
        {
            return _selectedBoosters.Exists(booster => booster.Id == id);
        }

        /// <summary>
        /// Any type other than the three handled here throws. Because selecting and limit checks
        /// call this method, they throw for such types too.
        /// </summary>
        public int GetBoosterSelectionLimit(BoosterType type)
        {
            var boostersSettings = _settings.Boosters;
            
            switch (type)
            {
                case BoosterType.ModuleUpgradeProbability:
                    return boostersSettings.ProbabilitySelectedBoostersMaxCount;
                case BoosterType.ModuleParameterUpgradeSoftPrice:
                    return boostersSettings.CreditsSelectedBoostersMaxCount;
                case BoosterType.ModuleParameterUpgradeChipsPrice:
                    return boostersSettings.ChipsSelectedBoostersMaxCount;
                default:
                    throw new Exception($"Undefined booster type {type}");
            }
        }

        /// <summary>
        /// True when the player owns at least one booster, with Count above zero, whose id belongs
        /// to the settings entries of the given type.
        /// </summary>
        public bool HasBoosters(BoosterType boosterType)
        {
            var filteredBoostersSettings = _settings
                .Boosters
                .Boosters
                .Where(booster => booster.Type == boosterType)
                .ToList();

            return _playerData
                .Boosters
                .Boosters
                .Any(booster => booster.Count > 0 && filteredBoostersSettings.Exists(boosterSettings => boosterSettings.Id == booster.Id));
        }

        /// <summary>
        /// Checks whether there is room to move the boosted value. Probability can only grow up to
        /// 100, and prices can only drop down to MinimalPrice, which are the clamps applied by
        /// GetModuleParameterUpgradeValue.
        /// </summary>
        public bool IsValueCanBeBoosted(Module module, ModuleParameterType moduleParameterType, BoosterType boosterType)
        {
            var value = GetModuleParameterUpgradeValue(module, moduleParameterType, boosterType);
            switch (boosterType)
            {
                case BoosterType.ModuleUpgradeProbability:
                    return value < 100;
                case BoosterType.ModuleParameterUpgradeChipsPrice:
                    return value > MinimalPrice;
                case BoosterType.ModuleParameterUpgradeSoftPrice:
                    return value > MinimalPrice;
                default:
                    throw new Exception($"Booster type {boosterType} is not exists");
            }
        }

        /// <summary>
        /// A parameter with no Upgrade settings has a base value of 0. That yields probability 0
        /// and, after clamping, a price of MinimalPrice.
        /// </summary>
        public int GetModuleParameterUpgradeValue(Module module, ModuleParameterType moduleParameterType,
            BoosterType boosterType)
        {
            var moduleParameter = module.GetModuleParameter(moduleParameterType);
            var upgradeSettings = moduleParameter.Settings.Upgrade;

            switch (boosterType)
            {
                case BoosterType.ModuleUpgradeProbability:
                    var probabilityValue = upgradeSettings?.Probability.Calculate(moduleParameter.LevelWithModule) ?? 0f;
                    return Math.Min(GetModuleParameterUpgradeValue(probabilityValue, BoosterType.ModuleUpgradeProbability), 100);
                case BoosterType.ModuleParameterUpgradeChipsPrice:
                    var chipsCostValue = upgradeSettings?.ChipsCost.Calculate(moduleParameter.LevelWithModule) ?? 0f;
                    return Math.Max(GetModuleParameterUpgradeValue(chipsCostValue, BoosterType.ModuleParameterUpgradeChipsPrice), MinimalPrice);
                case BoosterType.ModuleParameterUpgradeSoftPrice:
                    var softCostValue = upgradeSettings?.SoftCost.Calculate(moduleParameter.LevelWithModule) ?? 0f;
                    return Math.Max(GetModuleParameterUpgradeValue(softCostValue, BoosterType.ModuleParameterUpgradeSoftPrice), MinimalPrice);
                default:
                    throw new Exception($"Booster type {boosterType} is not exists");
            }
        }

        /// <summary>
        /// Gives the change one booster would make on the parameter's base value, whether or not
        /// that booster is selected. The curve used is chosen by the booster's own type.
        /// </summary>
        public int GetModuleParameterValueChanges(Module module, ModuleParameterType moduleParameterType,
            BoosterSettings boosterSettings)
        {
            var moduleParameter = module.GetModuleParameter(moduleParameterType);
            var upgradeSettings = moduleParameter.Settings.Upgrade;
            var boosterType = boosterSettings.Type;
            switch (boosterType)
            {
                case BoosterType.ModuleUpgradeProbability:
                    var probabilityValue = upgradeSettings?.Probability.Calculate(moduleParameter.LevelWithModule) ?? 0f;
                    return GetModuleParameterValueChanges(probabilityValue, boosterSettings);
                case BoosterType.ModuleParameterUpgradeChipsPrice:
                    var chipsCostValue = upgradeSettings?.ChipsCost.Calculate(moduleParameter.LevelWithModule) ?? 0f;
                    return GetModuleParameterValueChanges(chipsCostValue, boosterSettings);
                case BoosterType.ModuleParameterUpgradeSoftPrice:
                    var softCostValue = upgradeSettings?.SoftCost.Calculate(moduleParameter.LevelWithModule) ?? 0f;
                    return GetModuleParameterValueChanges(softCostValue, boosterSettings);
                default:
                    throw new Exception($"Booster type {boosterSettings.Type} is not exists");
            }
        }
        
        /// <summary>
        /// With no selected boosters of this type, the raw value is rounded by type: up for
        /// probability, down for prices. Otherwise each booster's change is rounded separately, the
        /// changes are summed, added to the unrounded value, and the total is rounded to nearest.
        /// Example: probability 42.3 with one booster whose multiplier is 1.5 gives a change of
        /// ceil(21.15) = 22, and 42.3 + 22 rounds to 64.
        /// </summary>
        private int GetModuleParameterUpgradeValue(float value, BoosterType boosterType)
        {
            var boosters = _selectedBoosters.Where(x => x.Type == boosterType).ToList();
            if (boosters.Count == 0)
            {
                return RoundToIntByMethod(value, boosterType);
            }
            
            var boostersPower = boosters.Sum(x => GetModuleParameterValueChanges(value, x));

            return Mathf.RoundToInt(value + boostersPower);
        }

        private int GetModuleParameterValueChanges(float value, BoosterSettings boosterSettings)
        {
            if (boosterSettings == null)
            {
                return 0;
            }
            
            // The multiplier is stored as a factor, so 1 means no change and only the excess
            // scales the value. Disabled parts add nothing. Example: soft cost 250, multiplier 0.8
            // and increment -10 give -0.2 * 250 - 10 = -60.
            var multiplier = boosterSettings.IsMultiplierEnabled ? boosterSettings.Multiplier - 1 : 0f;
            var increment = boosterSettings.IsIncrementEnabled ? boosterSettings.Increment : 0f;
            var power = multiplier * value + increment;
            
            return RoundToIntByMethod(power, boosterSettings.Type);
        }

        private bool IsBoosterSelectionLimitReached(BoosterType type)
        {
            return GetCountOfSelectedBoosterByType(type) >= GetBoosterSelectionLimit(type);
        }

        private int GetCountOfSelectedBoosterByType(BoosterType type)
        {
            return _selectedBoosters.Count(booster => booster.Type == type);
        }

        /// <summary>
        /// Rounding pushes probability changes up and price changes down. For a negative price
        /// change such as -59.5, flooring gives -60, a larger cut.
        /// </summary>
        private int RoundToIntByMethod(float value, BoosterType boosterType)
        {
            switch (boosterType)
            {
                case BoosterType.ModuleUpgradeProbability:
                    return Mathf.CeilToInt(value);
                case BoosterType.ModuleParameterUpgradeChipsPrice:
                    return Mathf.FloorToInt(value);
                case BoosterType.ModuleParameterUpgradeSoftPrice:
                    return Mathf.FloorToInt(value);
                default:
                    throw new Exception($"Booster type {boosterType} is not exists");
            }
        }
    }
}
