/*
 * Registers the warp power parameter, flagged specific and without units or value format, and
 * appends its row after the parent provider's rows even when it is zero.
 */
using Data.Modules;
using ShipBuilding;
using ShipBuilding.Modules;
using System.Collections.Generic;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public class WarpEngineParametersDataProvider : ParametersDataProvider<WarpEngine>
    {
        public WarpEngineParametersDataProvider(WarpEngine module, IParametersDataProvider parentDataProvider = null) : base(module, parentDataProvider)
        {
            AddParameterSettings(ModuleParameterType.WarpPower, "%WARP_POWER%", "WarpPower", isSpecific: true);
        }

        protected override List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            var dataList = new List<ModuleParameterVisualData>();
            AddParameterData(dataList, ModuleParameterType.WarpPower);
            return dataList;
        }
    }
}
