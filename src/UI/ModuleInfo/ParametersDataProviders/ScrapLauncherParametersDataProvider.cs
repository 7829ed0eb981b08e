/*
 * Registers junk count and junk lifetime, the latter with the seconds units key, and appends both
 * after the parent provider's rows. Neither takes the not-zero filter, so both appear in the info
 * list and the full list alike.
 */
using Data.Modules;
using ShipBuilding;
using ShipBuilding.Modules;
using System.Collections.Generic;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public class ScrapLauncherParametersDataProvider : ParametersDataProvider<ScrapLauncher>
    {
        public ScrapLauncherParametersDataProvider(ScrapLauncher module, IParametersDataProvider parentDataProvider = null) : base(module, parentDataProvider)
        {
            AddParameterSettings(ModuleParameterType.JunkCount, "%JUNK_COUNT%", "JunkCount", isSpecific: true);
            AddParameterSettings(ModuleParameterType.JunkLifetime, "%SCRAP_LIFETIME%", "ScrapLifetime", valueUnitsKey: SecKey, isSpecific: true);
        }

        protected override List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            var dataList = new List<ModuleParameterVisualData>();
            AddParameterData(dataList, ModuleParameterType.JunkCount);
            AddParameterData(dataList, ModuleParameterType.JunkLifetime);
            return dataList;
        }
    }
}
