/*
 * Event carrying a module and the damage it took.
 */
using ShipBuilding.Modules;

public class ModuleDamagedEvent : EventManager.IEvent
{
    public Module module;
    public float damage;
}
