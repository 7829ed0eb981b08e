/*
 * Event without payload marking the purchase of a galaxy coordinates slot.
 */
namespace Events.Purchase
{
    public class GalaxyCoordinatesSlotPurchasedEvent : EventManager.IEvent
    {
        public GalaxyCoordinatesSlotPurchasedEvent()
        {
        }
    }
}
