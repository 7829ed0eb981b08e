/*
 * Extends the module upgrade event with the parameter involved and a flag for whether it was
 * upgraded; the base constructor stores the module.
 */
using Data.Modules;
using ShipBuilding.Modules;

namespace Events.Purchase
{
    public class ModuleParameterUpgradeEvent : ModuleUpgradeEvent
    {
        public ModuleParameterType ParameterType { get; }
        public bool ParameterUpgraded { get; }

        public ModuleParameterUpgradeEvent(Module module, ModuleParameterType parameterType,
            bool parameterUpgraded) : base(module)
        {
            ParameterType = parameterType;
            ParameterUpgraded = parameterUpgraded;
        }
    }
}
