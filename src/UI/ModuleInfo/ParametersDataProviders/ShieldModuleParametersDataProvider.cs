/*
 * Registers shield maximum regeneration, regeneration speed, radius and absorb amount and appends
 * them, in that order, after the parent provider's rows. Regeneration speed uses the per-second
 * units key and radius the cells key. All four are flagged specific, and none is dropped when
 * zero.
 */
using Data.Modules;
using ShipBuilding;
using ShipBuilding.Modules;
using System.Collections.Generic;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public class ShieldModuleParametersDataProvider : ParametersDataProvider<ShieldModule>
    {
        public ShieldModuleParametersDataProvider(ShieldModule module, IParametersDataProvider parentDataProvider = null) : base(module, parentDataProvider)
        {
            AddParameterSettings(ModuleParameterType.ShieldMaxRegen, "%MAX_REGENERATE%", "MaxRegen", isSpecific: true);
            AddParameterSettings(ModuleParameterType.ShieldRegenSpeed, "%REGEN_SPEED%", "RegenSpeed", valueUnitsKey: PerSecKey, isSpecific: true);
            AddParameterSettings(ModuleParameterType.ShieldRadius, "%SHIELD_RADIUS%", "ShieldRadius", valueUnitsKey: CellsKey, isSpecific: true);
            AddParameterSettings(ModuleParameterType.ShieldAbsorb, "%SHIELD_STRENGTH%", "AbsorbAmount", isSpecific: true);
        }

        protected override List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            var dataList = new List<ModuleParameterVisualData>();
            AddParameterData(dataList, ModuleParameterType.ShieldMaxRegen);
            AddParameterData(dataList, ModuleParameterType.ShieldRegenSpeed);
            AddParameterData(dataList, ModuleParameterType.ShieldRadius);
            AddParameterData(dataList, ModuleParameterType.ShieldAbsorb);
            return dataList;
        }
    }
}
