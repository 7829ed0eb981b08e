/*
 * Registers the point-defense shoot-down chances for mines, missiles and torpedoes, each shown
 * with the percentage format, and appends all three after the parent provider's rows. No not-zero
 * filter is passed, so a zero chance still appears in the info list.
 */
using Data.Modules;
using ShipBuilding;
using ShipBuilding.Modules;
using System.Collections.Generic;
using Module = ShipBuilding.Modules.Module;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public class PointDefenseParametersDataProvider : ParametersDataProvider<PointDefense>
    {
        public PointDefenseParametersDataProvider(PointDefense module, IParametersDataProvider parentDataProvider = null) : base(module, parentDataProvider)
        {
            AddParameterSettings(ModuleParameterType.MineChance, "%POINT_MINE%", "ShootDownChanceMine", valueFormat: PercentageValueFormat, isSpecific: true, parameterFormat: PercentsToInt);
            AddParameterSettings(ModuleParameterType.MissileChance, "%POINT_ROCKET%", "ShootDownChanceMissile", valueFormat: PercentageValueFormat, isSpecific: true, parameterFormat: PercentsToInt);
            AddParameterSettings(ModuleParameterType.TorpedoChance, "%POINT_TORPEDO%", "ShootDownChanceTorpedo", valueFormat: PercentageValueFormat, isSpecific: true, parameterFormat: PercentsToInt);
        }

        protected override List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            var dataList = new List<ModuleParameterVisualData>();
            AddParameterData(dataList, ModuleParameterType.MineChance);
            AddParameterData(dataList, ModuleParameterType.MissileChance);
            AddParameterData(dataList, ModuleParameterType.TorpedoChance);
            return dataList;
        }

        /// <summary>
        /// Multiplies the stored fraction by 100 without rounding, so 0.35 gives 35 and 0.355 gives
        /// 35.5.
        /// </summary>
        private static float PercentsToInt(Module module, float p)
        {
            return p * 100;
        }
    }
}
