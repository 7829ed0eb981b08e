/*
 * Event carrying a module that has lost half its health.
 */
using ShipBuilding.Modules;

public class ModuleLostHalfHealth : EventManager.IEvent
{
    public Module module;
}
