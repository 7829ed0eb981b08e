/*
 * Event carrying the module whose upgrade button was shown; the field stays public and writable.
 */
using ShipBuilding.Modules;

namespace Events
{
    public class ModuleUpgradeButtonShown : EventManager.IEvent
    {
        public Module Module;

        public ModuleUpgradeButtonShown(Module module)
        {
            Module = module;
        }
    }
}
