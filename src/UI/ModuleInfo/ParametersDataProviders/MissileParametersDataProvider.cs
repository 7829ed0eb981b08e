/*
 * Registers missile count, explosion radius and lifetime and appends them, in that order, after
 * the parent provider's rows. Count has no units, radius uses the cells key and lifetime the
 * seconds key. None of them takes the not-zero filter, so each appears in both the info list and
 * the full list.
 */
using Data.Modules;
using ShipBuilding;
using ShipBuilding.Modules;
using System.Collections.Generic;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public class MissileParametersDataProvider : ParametersDataProvider<Missile>
    {
        public MissileParametersDataProvider(Missile module, IParametersDataProvider parentDataProvider = null) : base(module, parentDataProvider)
        {
            AddParameterSettings(ModuleParameterType.MissileCount, "%MISSILE_COUNT%", "MissileCount", isSpecific: true);
            AddParameterSettings(ModuleParameterType.MissileExplosionRadius, "%MISSILE_EXPLOSION_RADIUS%", "MissileExplosionRadius", valueUnitsKey: CellsKey, isSpecific: true);
            AddParameterSettings(ModuleParameterType.MissileLifeTime, "%MISSILE_LIFETIME%", "MissileLifetime", valueUnitsKey: SecKey, isSpecific: true);
        }

        protected override List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            var dataList = new List<ModuleParameterVisualData>();
            AddParameterData(dataList, ModuleParameterType.MissileCount);
            AddParameterData(dataList, ModuleParameterType.MissileExplosionRadius);
            AddParameterData(dataList, ModuleParameterType.MissileLifeTime);
            return dataList;
        }
    }
}
