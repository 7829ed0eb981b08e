/*
 * Registers torpedo count, explosion radius and lifetime and appends them after the parent
 * provider's rows. Radius uses the cells units key and lifetime the seconds key. None of the three
 * takes the not-zero filter, so all of them show in the info list even at zero.
 */
using Data.Modules;
using ShipBuilding;
using ShipBuilding.Modules;
using System.Collections.Generic;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public class TorpedoParametersDataProvider : ParametersDataProvider<Torpedo>
    {
        public TorpedoParametersDataProvider(Torpedo module, IParametersDataProvider parentDataProvider = null) : base(module, parentDataProvider)
        {
            AddParameterSettings(ModuleParameterType.TorpedoCount, "%TORPEDO_COUNT%", "TorpedoCount", isSpecific: true);
            AddParameterSettings(ModuleParameterType.TorpedoExplosionRadius, "%TORPEDO_EXPLOSION_RADIUS%", 
                "TorpedoExplosionRadius", valueUnitsKey: CellsKey, isSpecific: true);
            AddParameterSettings(ModuleParameterType.TorpedoLifetime, "%MISSILE_LIFETIME%", "TorpedoLifetime", valueUnitsKey: SecKey, isSpecific: true);
        }

        protected override List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            var dataList = new List<ModuleParameterVisualData>();
            AddParameterData(dataList, ModuleParameterType.TorpedoCount);
            AddParameterData(dataList, ModuleParameterType.TorpedoExplosionRadius);
            AddParameterData(dataList, ModuleParameterType.TorpedoLifetime);
            return dataList;
        }
    }
}
