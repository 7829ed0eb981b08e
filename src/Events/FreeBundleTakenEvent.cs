/*
 * Event without payload; its type alone signals a free bundle was taken.
 */
namespace Events
{
    public class FreeBundleTakenEvent : EventManager.IEvent
    {
        public FreeBundleTakenEvent()
        {
        }
    }
}
