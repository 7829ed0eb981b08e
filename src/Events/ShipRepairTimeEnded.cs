/*
 * Event carrying the slot index whose ship repair time has ended.
 */
namespace Events
{
    public class ShipRepairTimeEnded : EventManager.IEvent
    {
        public int Slot { get; }

        public ShipRepairTimeEnded(int slot)
        {
            Slot = slot;
        }
    }
}
