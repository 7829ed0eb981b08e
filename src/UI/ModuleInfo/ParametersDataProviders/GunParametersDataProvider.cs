/*
 * Describes gun parameters for module info: damage, range, fire cone, fire rate and, for ballistic
 * guns only, damage drop-off. Several settings carry a parameterFormat that converts the stored
 * value for display. Damage is the only row here that honours the not-zero filter of the info
 * list.
 */
using Data.Modules;
using ShipBuilding;
using ShipBuilding.Modules;
using System;
using System.Collections.Generic;
using Module = ShipBuilding.Modules.Module;
using UnityEngine;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public class GunParametersDataProvider : ParametersDataProvider<Gun>
    {
        public GunParametersDataProvider(Gun module, IParametersDataProvider parentDataProvider = null) : base(module, parentDataProvider)
        {
            AddParameterSettings(ModuleParameterType.Damage, "%DAMAGE%", "Damage", isSpecific: true);
            AddParameterSettings(ModuleParameterType.Range, "%RANGE%", "Range", valueUnitsKey: CellsKey, isSpecific: true);
            // The fire cone is doubled and rounded to two decimals; for example, 22.5 becomes 45.
            AddParameterSettings(ModuleParameterType.FireCone, "%FIRE_CONE%", "FireCone", valueFormat:  DegreesValueFormat, isSpecific: true, parameterFormat:  (mod, value) => (float)Math.Round(value * 2, 2));
            AddParameterSettings(ModuleParameterType.AttackSpeed, "%FIRE_RATE%", "FireRate", valueUnitsKey: ShotsPerSecKey, isSpecific: true, parameterFormat: CalculateFireRate);
            // Drop-off is stored as a fraction and scaled by 100; for example, 0.25 becomes 25.
            AddParameterSettings(ModuleParameterType.DamageDropOff, "%DROP_OFF%", "DropOff", valueFormat: PercentageValueFormat, isSpecific: true, parameterFormat: (mod, value) => value*100);
        }

        protected override List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            var dataList = new List<ModuleParameterVisualData>();
            // In the info list a zero damage row is dropped unless a parent module has non-zero
            // damage.
            AddParameterData(dataList, ModuleParameterType.Damage, notZeroCondition);
            AddParameterData(dataList, ModuleParameterType.Range);
            AddParameterData(dataList, ModuleParameterType.FireCone);
            AddParameterData(dataList, ModuleParameterType.AttackSpeed);
            // The predicate removes the drop-off row for any gun whose Category is not Ballistic.
            AddParameterData(dataList, ModuleParameterType.DamageDropOff, condition: module => module.Category == ModuleCategories.Ballistic);

            return dataList;
        }

        /// <summary>
        /// Turns the stored attack-speed value into a rate, rounded to three decimals. For
        /// non-burst fire the rate is 1/value, so 0.4 gives 2.5. A module that is not a Gun yields
        /// 0.
        /// </summary>
        private static float CalculateFireRate(Module module,float value)
        {
            var gun = module as Gun;
            if (gun == null)
                return 0;

            if (gun.FireMode != FireMode.Burst)
                return (float) Math.Round(1f / value, 3);
            
            // A burst lasts its shot count times the stored value plus the burst delay. For
            // example, value 0.1, 3 shots and delay 0.7 give 1.0, so the rate is 3/1.0 = 3.
            var burstDuration = value * gun.BurstFireCount + gun.BurstDelay;
            
            return (float) Math.Round(gun.BurstFireCount / burstDuration, 3);
        }
    }
}
