/*
 * Parameter list for an EMP launcher module, made up of a single offline-time entry registered
 * with SecKey.
 */
using System.Collections.Generic;
using Data.Modules;
using ShipBuilding.Modules;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public class EmpLauncherParametersDataProvider : ParametersDataProvider<EMPLauncher>
    {
        public EmpLauncherParametersDataProvider(EMPLauncher module, IParametersDataProvider parentDataProvider = null) : base(module, parentDataProvider)
        {
            AddParameterSettings(ModuleParameterType.OfflineTime, "%OFFLINE_TIME%", "OfflineTime", "", SecKey, isSpecific: true);
        }

        /// <summary>
        /// Always returns this one entry.
        /// </summary>
        protected override List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            var result = new List<ModuleParameterVisualData>();
            AddParameterData(result, ModuleParameterType.OfflineTime);
            return result;
        }
    }
}
