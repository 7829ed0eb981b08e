/*
 * Registers mine count, explosion radius and lifetime for mine launchers and appends them, in that
 * order, after the rows from any parent provider. Radius uses the cells units key and lifetime the
 * seconds key. None of the three is filtered out when zero, so all of them appear in both the info
 * list and the full list.
 */
using Data.Modules;
using ShipBuilding;
using ShipBuilding.Modules;
using System.Collections.Generic;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public class MineLauncherParametersDataProvider : ParametersDataProvider<MineLauncher>
    {
        public MineLauncherParametersDataProvider(MineLauncher module, IParametersDataProvider parentDataProvider = null) : base(module, parentDataProvider)
        {
            AddParameterSettings(ModuleParameterType.MineCount, "%MINE_COUNT%", "MineCount", isSpecific: true);
            AddParameterSettings(ModuleParameterType.MineExplosionRadius, "%MINE_EXPLOSION_RADIUS%", "MineExplosionRadius", valueUnitsKey: CellsKey, isSpecific: true);
            AddParameterSettings(ModuleParameterType.MineLifetime, "%MINE_LIFETIME%", "MineLifetime", valueUnitsKey: SecKey, isSpecific: true);
        }

        protected override List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            var dataList = new List<ModuleParameterVisualData>();
            AddParameterData(dataList, ModuleParameterType.MineCount);
            AddParameterData(dataList, ModuleParameterType.MineExplosionRadius);
            AddParameterData(dataList, ModuleParameterType.MineLifetime);
            return dataList;
        }
    }
}
