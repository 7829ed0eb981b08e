/*
 * Event without payload signaling that a ship's undo list changed.
 */
namespace Events
{
    public class UndoListForShipChangedEvent : EventManager.IEvent
    {
        public UndoListForShipChangedEvent()
        {
        }
    }
}
