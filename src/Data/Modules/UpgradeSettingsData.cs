/*
 * Upgrade configuration for one module parameter: cost, value and probability Functions,
 * prerequisites, and counts of parameter levels for each module level.
 * GetLevelsCountSumBeforeLevel turns these counts into a running total for a given module level.
 * GetClosestSettings picks the entry nearest to a module level from any list of level-keyed
 * settings. ConfigureForExport swaps default Functions for null, and because IsDefault treats null
 * as default, IsDefault reports the same result before and after.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Data.Modules
{
    [Serializable]
    public class UpgradeSettings
    {
        [JsonProperty("o")]
        public int OrderInScheme = 0;

        /// <summary>
        /// True only when all five Functions are default or null.
        /// </summary>
        [JsonIgnore]
        public bool IsDefault =>
            (SoftCost?.IsDefault ?? true) &&
            (HardCost?.IsDefault ?? true) &&
            (ChipsCost?.IsDefault ?? true) &&
            (Value?.IsDefault ?? true) &&
            (Probability?.IsDefault ?? true);

        [JsonProperty("sc")]
        public Function SoftCost = new Function();

        [JsonProperty("hc")]
        public Function HardCost = new Function();

        [JsonProperty("cc")]
        public Function ChipsCost = new Function();

        [JsonProperty("v")]
        public Function Value = new Function();

        [JsonProperty("p")]
        public Function Probability = new Function();

        [JsonProperty("rml")]
        public int RequiredModuleLevel;

        [JsonProperty("rpt")]
        public ModuleParameterType RequiredParameterType = ModuleParameterType.None;

        [JsonProperty("l")]
        public List<ParameterSettingsForModuleLevel> SettingsForModuleLevels = new List<ParameterSettingsForModuleLevel>();

        /// <summary>
        /// Sums LevelsCount over module levels from the required level up to, but not including,
        /// moduleLevel. Each entry's count covers the levels after the previous entry up to its own
        /// level, and levels past the last entry repeat its count. Example with RequiredModuleLevel
        /// 3, one entry (3, 2) and moduleLevel 6: a (2, 0) entry is inserted, (3, 2) adds 2, then
        /// deltaRest 2 adds 4, giving 6.
        /// </summary>
        public int GetLevelsCountSumBeforeLevel(int moduleLevel)
        {
            if (SettingsForModuleLevels.Count == 0)
            {
                return 0;
            }
            
            if (moduleLevel <= RequiredModuleLevel)
            {
                return 0;
            }
                
            var sum = 0;
            var settingsForLevels = SettingsForModuleLevels.OrderBy(x => x.ModuleLevel).ToList();
            if (moduleLevel == 1)
            {
                return 0;
            }

            // The zero-count entry just below the required level makes the first real entry's
            // delta start from RequiredModuleLevel - 1.
            if (RequiredModuleLevel > 1)
            {
                settingsForLevels.Insert(0, new ParameterSettingsForModuleLevel()
                {
                    ModuleLevel = RequiredModuleLevel - 1,
                    LevelsCount = 0
                });
            }

            var requiredLevel = 0;
            var lastCount = 0;
            foreach (var settingsForLevel in settingsForLevels)
            {
                if (settingsForLevel.ModuleLevel < RequiredModuleLevel)
                {
                    lastCount = settingsForLevel.LevelsCount;
                    requiredLevel = RequiredModuleLevel - 1;
                    continue;
                }

                // An entry above moduleLevel ends the loop. requiredLevel then exceeds
                // moduleLevel, so deltaRest is negative and adds nothing.
                if (settingsForLevel.ModuleLevel > moduleLevel)
                {
                    requiredLevel = settingsForLevel.ModuleLevel;
                    lastCount = settingsForLevel.LevelsCount;
                    break;
                }
                
                var delta = settingsForLevel.ModuleLevel - requiredLevel;
                if (settingsForLevel.ModuleLevel == moduleLevel)
                {
                    // moduleLevel itself is excluded, so an entry at exactly that level counts one
                    // level fewer.
                    delta--;
                }
                sum += settingsForLevel.LevelsCount * delta;
                requiredLevel = settingsForLevel.ModuleLevel;
                lastCount = settingsForLevel.LevelsCount;
            }
            
            var deltaRest = moduleLevel - requiredLevel - 1;
            if (deltaRest > 0)
            {
                sum += lastCount * deltaRest;
            }
            
            return sum;
        }

        public void ConfigureForExport()
        {
            if (SoftCost?.IsDefault ?? false) SoftCost = null;
            if (HardCost?.IsDefault ?? false) HardCost = null;
            if (ChipsCost?.IsDefault ?? false) ChipsCost = null;
            if (Value?.IsDefault ?? false) Value = null;
            if (Probability?.IsDefault ?? false) Probability = null;
        }

        [Serializable]
        public class ParameterSettingsForModuleLevel : SettingsForModuleLevel
        {
            [JsonProperty("lc")]
            public int LevelsCount;
        }
    }

    public class SettingsForModuleLevel
    {
        [JsonProperty("l")]
        public int ModuleLevel;

        /// <summary>
        /// Returns the exact match if there is one. Otherwise it returns the entry with the
        /// smallest level distance, with ties going to the higher level: for levels 2 and 6 and a
        /// query of 4, it returns 6. An empty collection gives null.
        /// </summary>
        public static T GetClosestSettings<T>(IReadOnlyCollection<T> settingsForModuleLevels, int moduleLevel)
            where T : SettingsForModuleLevel
        {
            var result = settingsForModuleLevels.FirstOrDefault(x => x.ModuleLevel == moduleLevel);
            if (result != null)
            {
                return result;
            }

            var minDif = int.MaxValue;
            foreach (var settingsForModuleLevel in settingsForModuleLevels)
            {
                var dif = Math.Abs(settingsForModuleLevel.ModuleLevel - moduleLevel);
                if (minDif < dif ||
                    (minDif == dif && result?.ModuleLevel >= settingsForModuleLevel.ModuleLevel))
                {
                    continue;
                }
                
                minDif = dif;
                result = settingsForModuleLevel;
            }

            return result;
        }
    }
}
