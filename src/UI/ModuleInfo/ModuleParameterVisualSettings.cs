/*
 * Describes how a parameter is shown: its localization key, icon id, value format, units key,
 * whether a larger value counts as worse, and an optional callback that rescales the raw value for
 * a given module.
 */
using System;
using Data.Modules;

namespace UI.ModuleInfo
{
    public struct ModuleParameterVisualSettings
    {
        public string TitleKey { get; set; }
        public string IconId { get; set; }
        /// <summary>
        /// ValueFormat, ValueUnitsKey and IsSpecific can only be set through the constructor.
        /// </summary>
        public string ValueFormat { get; }
        public string ValueUnitsKey { get; }
        public bool InvertedDiffMeaning { get; set; }
        public bool IsSpecific { get; }
        
        /// <summary>
        /// When null, formatters show the raw value unchanged.
        /// </summary>
        public Func<ShipBuilding.Modules.Module, float, float> ParameterFormat;

        public ModuleParameterVisualSettings(string titleKey, string iconId, string valueFormat = "", string valueUnitsKey = "",
            bool invertedDiffMeaning = false, bool isSpecific = false, Func<ShipBuilding.Modules.Module, float, float> parameterFormat = null)
        {
            TitleKey = titleKey;
            IconId = iconId;
            ValueFormat = valueFormat;
            ValueUnitsKey = valueUnitsKey;
            InvertedDiffMeaning = invertedDiffMeaning;
            IsSpecific = isSpecific;
            ParameterFormat = parameterFormat;
        }
    }
}
