/*
 * Event without payload; its type alone signals restored scanner energy.
 */
namespace Events
{
    public class ScannerEnergyRestoredEvent : EventManager.IEvent
    {
        public ScannerEnergyRestoredEvent()
        {
        }
    }
}
