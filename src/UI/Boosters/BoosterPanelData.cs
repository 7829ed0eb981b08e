/*
 * Immutable bundle of a booster's settings, the module it applies to, the module parameter and the
 * effect value; every property is set once in the constructor.
 */
using Data.Boosters;
using ShipBuilding.Modules;
using Data.Modules;

namespace UI.Boosters
{
    public class BoosterPanelData
    {
        public BoosterSettings BoosterSettings { get; }
        public Module Module { get; }
        public ModuleParameterType ModuleParameterType { get; }
        
        public int BoosterEffectValue { get; }

        public BoosterPanelData(BoosterSettings boosterSettings, Module module, ModuleParameterType moduleParameterType, int boosterEffectValue)
        {
            BoosterSettings = boosterSettings;
            Module = module;
            ModuleParameterType = moduleParameterType;
            BoosterEffectValue = boosterEffectValue;
        }
    }
}
