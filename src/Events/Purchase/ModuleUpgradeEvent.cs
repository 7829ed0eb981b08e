/*
 * Event carrying the upgraded module, set once in the constructor and read-only afterwards.
 */
using ShipBuilding.Modules;

namespace Events.Purchase
{
    public class ModuleUpgradeEvent : EventManager.IEvent
    {
        public ModuleUpgradeEvent(Module module)
        {
            Module = module;
        }

        public Module Module { get; }
    }
}
