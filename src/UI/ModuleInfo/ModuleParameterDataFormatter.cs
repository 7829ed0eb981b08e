/*
 * Turns a module parameter's numeric value into display text. Every public overload passes the
 * value through the settings' optional ParameterFormat callback, renders it with up to three
 * decimals, then applies the settings' ValueFormat and the localized units. When a parent value is
 * present and ParentValueFormat is set, the first overload can show the module value, the parent
 * value and a signed, optionally colored difference. The public properties are read on every call,
 * so they must be set before formatting.
 */
using System;
using System.Globalization;
using UnityEngine;
using Utils;
using Utils.Localization;
using Zenject;

namespace UI.ModuleInfo
{
    public class ModuleParameterDataFormatter
    {
        /// <summary>
        /// Filled by Zenject injection; it localizes the units key in ApplyFormatInternal.
        /// </summary>
        [Inject]
        private readonly Localizer _localizer;
        
        /// <summary>
        /// Composite format with {0} module value, {1} parent value and {2} the signed diff; when
        /// null or empty, no diff text is ever produced.
        /// </summary>
        public string ParentValueFormat { get; set; }
        /// <summary>
        /// Composite format with {0} the formatted value and {1} the localized units text; units
        /// are added only when this and the settings' units key are both non-empty.
        /// </summary>
        public string ValueUnitsFormat { get; set; }
        /// <summary>
        /// Optional colors for the diff text; when the matching one is null, the diff stays
        /// uncolored.
        /// </summary>
        public Color? PositiveDiffColor { get; set; }
        public Color? NegativeDiffColor { get; set; }

        /// <summary>
        /// Uses the diff string when one is available and otherwise the single value; either way
        /// the result then goes through ApplyFormatInternal.
        /// </summary>
        public string ApplyFormat(ShipBuilding.Modules.Module module, ModuleParameterVisualData parameterVisualData,
            ModuleParameterVisualSettings parameterVisualSettings)
        {
            // The callback gets the module argument here, while the diff path calls it with
            // parameterVisualData.Module.
            var formattedValue = parameterVisualSettings.ParameterFormat?.Invoke(module, parameterVisualData.Value) ?? parameterVisualData.Value;
            var resultString = GetStringWithValuesDiff(parameterVisualData, parameterVisualSettings) ??
                               ConvertValueToString(formattedValue);
            resultString = ApplyFormatInternal(resultString, parameterVisualSettings);
            return resultString;
        }

        /// <summary>
        /// Colors the number before ValueFormat and units are applied, so any surrounding format
        /// text and units stay uncolored.
        /// </summary>
        public string ApplyFormat(float value, ShipBuilding.Modules.Module module, ModuleParameterVisualSettings parameterVisualSettings,
            Color color)
        {
            var formattedValue = parameterVisualSettings.ParameterFormat?.Invoke(module, value) ?? value;
            var result = ConvertValueToString(formattedValue);
            result = StringUtil.GetColoredString(result, color);
            result = ApplyFormatInternal(result, parameterVisualSettings);
            return result;
        }

        public string ApplyFormat(float value, ShipBuilding.Modules.Module module, ModuleParameterVisualSettings parameterVisualSettings)
        {
            var formattedValue = parameterVisualSettings.ParameterFormat?.Invoke(module, value) ?? value;
            var result = ConvertValueToString(formattedValue);
            result = ApplyFormatInternal(result, parameterVisualSettings);
            return result;
        }

        /// <summary>
        /// ValueFormat is applied first and the units second; for example, "{0}%" then "{0} {1}"
        /// turns "5" into "5% sec".
        /// </summary>
        private string ApplyFormatInternal(string value, ModuleParameterVisualSettings parameterVisualSettings)
        {
            var format = parameterVisualSettings.ValueFormat;
            var unitsKey = parameterVisualSettings.ValueUnitsKey;
            if (!string.IsNullOrEmpty(format))
            {
                value = string.Format(format, value);
            }

            if (!string.IsNullOrEmpty(unitsKey) && !string.IsNullOrEmpty(ValueUnitsFormat))
            {
                value = string.Format(ValueUnitsFormat, value, _localizer.Convert(unitsKey));
            }

            return value;
        }

        /// <summary>
        /// Returns null when there is no parent value, no ParentValueFormat, or no real difference,
        /// which makes ApplyFormat fall back to the plain value.
        /// </summary>
        private string GetStringWithValuesDiff(ModuleParameterVisualData parameterVisualData, ModuleParameterVisualSettings parameterVisualSettings)
        {
            var moduleValue = parameterVisualSettings.ParameterFormat?.Invoke(parameterVisualData.Module, parameterVisualData.Value) ?? parameterVisualData.Value;
            if (!parameterVisualData.ParentValue.HasValue || string.IsNullOrEmpty(ParentValueFormat))
            {
                return null;
            }

            // When the module has a parent, the parent value is formatted with the parent module,
            // so a module-dependent callback uses the module that owns that value.
            var parentModule = parameterVisualData.Module != null ? parameterVisualData.Module.Parent : null;
            var moduleForParameterFormat = parentModule != null ? parentModule : parameterVisualData.Module;
            
            var parentValue = parameterVisualSettings.ParameterFormat?.Invoke(moduleForParameterFormat, parameterVisualData.ParentValue.Value) ?? parameterVisualData.ParentValue.Value;
            var diff = moduleValue - parentValue;
            // Values within Mathf.Approximately's tolerance count as equal, so no "+ 0" diff is
            // shown.
            if (Mathf.Approximately(diff, 0f))
            {
                return null;
            }

            return string.Format(ParentValueFormat, ConvertValueToString(moduleValue), ConvertValueToString(parentValue), FormatValuesDiff(diff, parameterVisualSettings.InvertedDiffMeaning));
        }

        /// <summary>
        /// For example, 1.23456 becomes "1.235" and 2.0 becomes "2"; the decimal separator follows
        /// the current culture.
        /// </summary>
        private static string ConvertValueToString(float value)
        {
            return value.ToString("0.###", CultureInfo.CurrentCulture);
        }
        
        /// <summary>
        /// For a module value of 12 and a parent value of 10 the diff is 2, which gives " + 2" in
        /// the positive color, or the negative color when InvertedDiffMeaning is set.
        /// </summary>
        private string FormatValuesDiff(float diff, bool invertedDiffMeaning)
        {
            var isDiffPositive = diff > 0;
            var diffString = ConvertValueToString(Mathf.Abs(diff));
            diffString = isDiffPositive ? $" + {diffString}" : $" - {diffString}";
            diffString = WrapDiffValueStringWithColor(diffString, invertedDiffMeaning ? !isDiffPositive : isDiffPositive);
            return diffString;
        }

        private string WrapDiffValueStringWithColor(string diffValueString, bool diffIsPositive)
        {
            var currentColor = diffIsPositive ? PositiveDiffColor : NegativeDiffColor;
            if (currentColor != null)
            {
                return StringUtil.GetColoredString(diffValueString, currentColor.Value);
            }

            return diffValueString;
        }
    }
}
