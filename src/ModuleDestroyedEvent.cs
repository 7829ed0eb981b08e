/*
 * Event carrying a module that was destroyed.
 */
using ShipBuilding.Modules;

public class ModuleDestroyedEvent : EventManager.IEvent
{
    public Module module;
}
