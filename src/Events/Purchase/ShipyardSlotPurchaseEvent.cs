/*
 * PurchaseEvent subtype with no data of its own, marking a shipyard slot purchase.
 */
namespace Events.Purchase
{
    public class ShipyardSlotPurchaseEvent : PurchaseEvent
    {
        public ShipyardSlotPurchaseEvent()
        {
        }
    }
}
