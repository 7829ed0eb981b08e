/*
 * Event carrying one flag telling listeners whether a free bundle is available.
 */
namespace Events
{
    public class FreeBundleAvailableEvent : EventManager.IEvent
    {
        public bool Available { get; private set; }

        public FreeBundleAvailableEvent(bool available)
        {
            Available = available;
        }
    }
}
