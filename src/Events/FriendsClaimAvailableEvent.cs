/*
 * Event carrying one flag telling listeners whether a friends claim is available.
 */
namespace Events
{
    public class FriendsClaimAvailableEvent : EventManager.IEvent
    {
        public bool Available { get; private set; }

        public FriendsClaimAvailableEvent(bool available)
        {
            Available = available;
        }
    }
}
