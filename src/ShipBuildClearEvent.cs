/// <summary>
/// Event carrying a slot number and a build index fixed at construction.
/// </summary>
public class ShipBuildClearEvent : EventManager.IEvent
{
    public ShipBuildClearEvent(int slot, int buildIndex)
    {
        Slot = slot;
        BuildIndex = buildIndex;
    }
    
    public int Slot { get; }
    public int BuildIndex { get; }
}
