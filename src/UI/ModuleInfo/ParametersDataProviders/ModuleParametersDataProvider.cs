/*
 * Supplies parameters not tied to one module kind: health, armor, mass, reflect, power generation,
 * explosion damage and radius, and power usage. None of them is marked specific, and the mass,
 * explosion and power usage rows carry invertedDiffMeaning. Power usage is registered here but
 * listed only by GetAllParametersData, through the override of GetAllParametersDataInternal.
 */
using Data.Modules;
using ShipBuilding;
using ShipBuilding.Modules;
using System;
using System.Collections.Generic;
using Module = ShipBuilding.Modules.Module;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public class ModuleParametersDataProvider : ParametersDataProvider<Module>
    {
        public ModuleParametersDataProvider(Module module, IParametersDataProvider parentDataProvider = null) : base(module, parentDataProvider)
        {
            AddParameterSettings(ModuleParameterType.MaxHealth, "%HEALTH%", "Health");
            AddParameterSettings(ModuleParameterType.Armor, "%ARMOR%", "Armor");
            AddParameterSettings(ModuleParameterType.Mass, "%MASS%", "Mass", invertedDiffMeaning: true);
            // Reflect is stored as a fraction and shown as its complement in percent, rounded to
            // one decimal; for example, 0.75 gives 25.
            AddParameterSettings(ModuleParameterType.Reflect, "%REFLECT%", "Reflect", valueFormat: PercentageValueFormat, parameterFormat: (mod,value) => CalculateReflection(value));
            AddParameterSettings(ModuleParameterType.PowerGeneration, "%POWER_GENERATION%", "PowerGeneration");
            AddParameterSettings(ModuleParameterType.ExplosionDamage, "%EXPLOSION_DAMAGE%", "ExplosionDamage", invertedDiffMeaning: true);
            AddParameterSettings(ModuleParameterType.ExplosionRadius, "%EXPLOSION_RADIUS%", "ExplosionRadius", valueUnitsKey: CellsKey, invertedDiffMeaning: true);
            AddParameterSettings(ModuleParameterType.PowerUsage, "%POWER_USE%", "PowerUsage", invertedDiffMeaning: true);
        }

        protected override List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            var dataList = new List<ModuleParameterVisualData>();
            AddParameterData(dataList, ModuleParameterType.MaxHealth);
            AddParameterData(dataList, ModuleParameterType.Armor);
            AddParameterData(dataList, ModuleParameterType.Mass);
            AddParameterData(dataList, ModuleParameterType.Reflect);
            // Power generation and the explosion rows are dropped from the info list when zero,
            // unless a parent module has a non-zero value.
            AddParameterData(dataList, ModuleParameterType.PowerGeneration, notZeroCondition);
            AddParameterData(dataList, ModuleParameterType.ExplosionDamage, notZeroCondition);
            AddParameterData(dataList, ModuleParameterType.ExplosionRadius, notZeroCondition);
            return dataList;
        }

        protected override List<ModuleParameterVisualData> GetAllParametersDataInternal()
        {
            // The base call runs GetParametersDataInternal(false), so the full list holds every
            // row above, unfiltered, with power usage added at the end.
            var dataList = base.GetAllParametersDataInternal();
            AddParameterData(dataList, ModuleParameterType.PowerUsage);
            return dataList;
        }

        private static float CalculateReflection(float reflect)
        {
            return (float) Math.Round((1 - reflect) * 100, 1);
        }
    }
}
