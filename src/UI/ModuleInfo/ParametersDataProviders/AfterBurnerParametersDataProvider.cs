/*
 * Parameter list for an afterburner module. The constructor registers display settings for
 * duration, movement boost and turn boost, and the override returns data for those three types.
 */
using System.Collections.Generic;
using Data.Modules;
using ShipBuilding.Modules;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public class AfterBurnerParametersDataProvider : ParametersDataProvider<AfterBurner>
    {
        public AfterBurnerParametersDataProvider(AfterBurner module, IParametersDataProvider parentDataProvider = null) : base(module, parentDataProvider)
        {
            // Duration is the only entry here given SecKey; the other two pass an empty string in
            // that position.
            AddParameterSettings(ModuleParameterType.Duration, "%DURATION%", "Duration", "", SecKey, isSpecific: true);
            AddParameterSettings(ModuleParameterType.MovementBoost, "%MOVEMENT_BOOST%", "MovementBoost", "", "", isSpecific: true);
            AddParameterSettings(ModuleParameterType.TurnBoost, "%TURN_BOOST%", "TurnBoost", "", "", isSpecific: true);
        }

        /// <summary>
        /// The list order follows the order of the AddParameterData calls.
        /// </summary>
        protected override List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            var result = new List<ModuleParameterVisualData>();
            AddParameterData(result, ModuleParameterType.Duration);
            AddParameterData(result, ModuleParameterType.MovementBoost);
            AddParameterData(result, ModuleParameterType.TurnBoost);
            return result;
        }
    }
}
