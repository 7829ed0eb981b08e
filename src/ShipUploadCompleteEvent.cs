/// <summary>
/// Event with a slot and a build index fixed at construction; the constructor takes the slot first.
/// </summary>
public class ShipUploadCompleteEvent : EventManager.IEvent
{
    public ShipUploadCompleteEvent(int slot, int _buildIndex)
    {
        BuildIndex = _buildIndex;
        Slot = slot;
    }

    public int Slot { get; }
    public int BuildIndex { get; }
}
