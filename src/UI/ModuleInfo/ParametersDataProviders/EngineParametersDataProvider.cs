/*
 * Registers engine thrust and turn parameters and lists them after the parent provider's rows.
 * Both rows are added even when zero, because no not-zero check is passed.
 */
using Data.Modules;
using ShipBuilding;
using ShipBuilding.Modules;
using System.Collections.Generic;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public class EngineParametersDataProvider : ParametersDataProvider<Engine>
    {
        public EngineParametersDataProvider(Engine module, IParametersDataProvider parentDataProvider  = null) : base(module, parentDataProvider)
        {
            AddParameterSettings(ModuleParameterType.EnginePower, "%THRUST_POWER%", "EnginePower", isSpecific: true);
            // Turn speed is shown at ten times its stored value; for example, 0.35 is displayed as
            // 3.5.
            AddParameterSettings(ModuleParameterType.TurnSpeed, "%TURN_POWER%", "TurnSpeed", isSpecific: true, parameterFormat: (mod,value) => value * 10);
        }

        protected override List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            var dataList = new List<ModuleParameterVisualData>();
            AddParameterData(dataList, ModuleParameterType.EnginePower);
            AddParameterData(dataList, ModuleParameterType.TurnSpeed);
            return dataList;
        }
    }
}
