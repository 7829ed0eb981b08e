/*
 * Adds the laser's maximum shoot duration, with the seconds units key, after the parent provider's
 * rows. The row appears even at zero, because no not-zero check is passed.
 */
using Data.Modules;
using ShipBuilding;
using ShipBuilding.Modules;
using System.Collections.Generic;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public class LaserParametersDataProvider : ParametersDataProvider<Laser>
    {
        public LaserParametersDataProvider(Laser module, IParametersDataProvider parentDataProvider = null) : base(module, parentDataProvider)
        {
            AddParameterSettings(ModuleParameterType.MaxShootDuration, "%LASER_DURATION%", "MaxShootDuration", valueUnitsKey: SecKey, isSpecific: true);
        }

        protected override List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            var dataList = new List<ModuleParameterVisualData>();
            AddParameterData(dataList, ModuleParameterType.MaxShootDuration);
            return dataList;
        }
    }
}
