/*
 * Works out a module parameter's current and next-level values from its serialized settings, the
 * stored parameter level and the module level. ConfigureParameter records the module level and the
 * matching ParameterData, then UpdateParameter caches Level, the level including earlier module
 * levels, and the values at that level and the next. The Value, NextLevelValue and LevelWithModule
 * getters compute these on first read, and the Settings and OriginalValue setters recompute them.
 * The Is* checks can instead be given a ModuleData to evaluate without touching the cache.
 */
using System;
using System.Linq;
using Data.Modules;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Modules
{
    [Serializable]
    public class ModuleParameter
    {
        [SerializeField] private ModuleParameterSettings _settings;
        
        [HideInInspector]
        [SerializeField] private ModuleParameterType _type;

        /// <summary>
        /// Set only by ConfigureParameter; GetLevel falls back to it when no ModuleData is passed.
        /// </summary>
        private ParameterData _parameterData;
        private int _levelWithModule;
        private float _value;
        private float _nextLevelValue;
        /// <summary>
        /// Stays false until the first UpdateParameter, so the first read of any cached getter
        /// fills every cached field.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Starts at 1, the same level ConfigureParameter assumes when moduleData is null.
        /// </summary>
        private int _moduleLevel = 1;
        
        public ModuleParameterType Type
        {
            get => _type;
            private set => _type = value;
        }

        public float Value
        {
            get
            {
                if (!_isInitialized)
                    UpdateParameter();

                return _value;
            }
        }

        public float NextLevelValue
        {
            get
            {
                if (!_isInitialized)
                    UpdateParameter();
                
                return _nextLevelValue;
            }
        }

        public int LevelWithModule
        {
            get 
            {
                if (!_isInitialized)
                    UpdateParameter();
                
                return _levelWithModule;
            }
        }
        
        public int Level { get; private set; }
        
        public float OriginalValue
        {
            get => _settings.OriginalValue;
            set
            {
                _settings.OriginalValue = value;
                UpdateParameter();
            }
        }

        public ModuleParameter(ModuleParameterType type)
        {
            Type = type;
        }

        public void ConfigureParameter(ModuleData moduleData)
        {
            // A null moduleData or missing entry yields a null ParameterData and module level 1,
            // so GetLevel reports level 0.
            var parameterData = moduleData?.Parameters?.FirstOrDefault(x => x.ParameterTypeId == Type);
            ConfigureParameter(parameterData, moduleData?.Level ?? 1);
        }

        public ModuleParameterSettings Settings
        {
            get => _settings;
            set
            {
                _settings = value;
                UpdateParameter();
            }
        }

        public ModuleParameterSettings GetSettingsForExport()
        {
            // A default upgrade is cleared from the held settings object itself, so the parameter
            // keeps no upgrade after export.
            if (_settings?.Upgrade?.IsDefault == true)
                _settings.Upgrade = null;
            
            _settings?.Upgrade?.ConfigureForExport();
            return _settings;
        }

        public bool IsParameterUpgraded(ModuleData moduleData = null)
        {
            var moduleLevel = moduleData?.Level ?? _moduleLevel;
            var level = GetLevel(moduleData);
            // Settings.Upgrade must be non-null here. With no matching settings entry, one level
            // counts as fully upgraded, so a level of 1 or more returns true.
            var levelsCount = SettingsForModuleLevel.GetClosestSettings(Settings.Upgrade.SettingsForModuleLevels, moduleLevel)?.LevelsCount ?? 1;
            return level >= levelsCount;
        }

        public bool IsParameterFullyUpgraded(ModuleData moduleData = null)
        {
            // maxValue is the largest x among the upgrade value's points; with no upgrade it is
            // null, and the lifted comparison below then returns false.
            var maxValue = Settings.Upgrade?.Value.Points.Max(x => x.x);
            var levelWithModule = moduleData == null ? _levelWithModule : GetLevelWithModule(moduleData);
            return maxValue <= levelWithModule;
        }
        
        public bool IsRequiredModuleLevelAvailable(int moduleLevel)
        {
            // Without an upgrade the required level is taken as 0, so every module level
            // qualifies.
            return (Settings.Upgrade?.RequiredModuleLevel ?? 0) <= moduleLevel;
        }

        private void UpdateParameter()
        {
            // Level must be set first: GetLevelWithModule falls back to Level when no ModuleData
            // is given.
            Level = GetLevel();
            _levelWithModule = GetLevelWithModule(); 
            _value = GetValue(_levelWithModule);
            _nextLevelValue = GetValue(_levelWithModule + 1);
            _isInitialized = true;
        }

        private int GetLevel(ModuleData moduleData = null)
        {
            var parameterData = moduleData?.Parameters?.FirstOrDefault(x => x.ParameterTypeId == Type) ?? _parameterData;
            
            // If the configured module level is above the last module-level entry, the parameter
            // counts as fully levelled at that entry's LevelsCount; e.g. last entry ModuleLevel 3
            // with LevelsCount 5 and _moduleLevel 4 gives 5. The comparison uses _moduleLevel even
            // when moduleData is passed.
            var settings = Settings.Upgrade?.SettingsForModuleLevels?.LastOrDefault();
            if (settings == null || settings.ModuleLevel >= _moduleLevel)
                return parameterData?.Level ?? 0;
            
            return settings.LevelsCount;
        }

        private int GetLevelWithModule(ModuleData moduleData = null)
        {
            var parameterLevel = moduleData?.Parameters.FirstOrDefault(x => x.ParameterTypeId == Type)?.Level ?? Level;
            var currentModuleLevel = moduleData?.Level ?? _moduleLevel;
            // The ?? applies to the whole sum, so with no upgrade the result is 0 rather than the
            // parameter level. Example: parameter level 2 plus 4 levels from earlier module levels
            // gives 6.
            return parameterLevel + _settings.Upgrade?.GetLevelsCountSumBeforeLevel(currentModuleLevel) ?? 0;
        }

        private float GetValue(int level)
        {
            // Falls back to OriginalValue (0 without settings) when there is no real upgrade, at
            // level 0, or before the required module level is reached.
            if (_settings?.Upgrade == null || _settings.Upgrade.IsDefault || level == 0 || 
                !IsRequiredModuleLevelAvailable(_moduleLevel))
                return _settings?.OriginalValue ?? 0;
            
            // Otherwise the upgrade value is evaluated at the combined level; a missing value also
            // falls back to OriginalValue.
            return _settings.Upgrade.Value?.Calculate(level) ?? _settings.OriginalValue;
        }

        private void ConfigureParameter(ParameterData parameterData, int moduleLevel)
        {
            _moduleLevel = moduleLevel;
            _parameterData = parameterData;
            UpdateParameter();
        }
    }
}
