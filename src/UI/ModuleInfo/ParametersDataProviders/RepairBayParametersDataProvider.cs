/*
 * Registers repair bay heal speed, maximum heal and maximum patients and appends them, in that
 * order, after the parent provider's rows. Heal speed uses the per-second units key and the other
 * two have no units. None of them is filtered out when zero, so all three show in both the info
 * list and the full list.
 */
using Data.Modules;
using ShipBuilding;
using ShipBuilding.Modules;
using System.Collections.Generic;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public class RepairBayParametersDataProvider : ParametersDataProvider<RepairBay>
    {
        public RepairBayParametersDataProvider(RepairBay module, IParametersDataProvider parentDataProvider = null) : base(module, parentDataProvider)
        {
            AddParameterSettings(ModuleParameterType.HealSpeed, "%REGEN_SPEED%", "HealSpeed", valueUnitsKey: PerSecKey, isSpecific: true);
            AddParameterSettings(ModuleParameterType.MaxHeal, "%MAX_REGEN%", "MaxHeal", isSpecific: true);
            AddParameterSettings(ModuleParameterType.MaxPatients, "%MAX_PATIENTS%", "MaxPatients", isSpecific: true);
        }

        protected override List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            var dataList = new List<ModuleParameterVisualData>();
            AddParameterData(dataList, ModuleParameterType.HealSpeed);
            AddParameterData(dataList, ModuleParameterType.MaxHeal);
            AddParameterData(dataList, ModuleParameterType.MaxPatients);
            return dataList;
        }
    }
}
