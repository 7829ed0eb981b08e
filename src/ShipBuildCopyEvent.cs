/// <summary>
/// Event carrying a slot plus source and destination build indices; the constructor takes the slot
/// first, then source, then destination.
/// </summary>
public class ShipBuildCopyEvent : EventManager.IEvent
{
    public ShipBuildCopyEvent(int slot, int sourceBuildIndex, int destinationBuildIndex)
    {
        SourceBuildIndex = sourceBuildIndex;
        DestinationBuildIndex = destinationBuildIndex;
        Slot = slot;
    }

    public int Slot { get; }
    public int SourceBuildIndex { get; }
    public int DestinationBuildIndex { get; }
}
