/*
 * Event carrying the index of the shipyard slot that was activated.
 */
namespace Events
{
    public class ShipyardSlotActivated : EventManager.IEvent
    {
        public int Slot { get; private set; }

        public ShipyardSlotActivated(int slot)
        {
            Slot = slot;
        }
    }
}
