/*
 * Holds one parameter's value for a module, along with an optional parent value to compare it
 * against.
 */
using Data.Modules;
using UnityEngine;

namespace UI.ModuleInfo
{
    public struct ModuleParameterVisualData
    {
        public ShipBuilding.Modules.Module Module { get; set; }
        public ModuleParameterType ParameterType { get; set; }
        public float Value { get; set; }
        public float? ParentValue { get; set; }
        
        /// <summary>
        /// Returns true only when a parent value exists and differs from Value beyond
        /// Mathf.Approximately's tolerance, matching the check the formatter uses to decide on a
        /// diff.
        /// </summary>
        public bool HasDiffWithParentValue()
        {
            if (!ParentValue.HasValue)
            {
                return false;
            }

            return !Mathf.Approximately(Value - ParentValue.Value, 0f);
        }
    }
}
