/*
 * Event without payload; its type alone marks flotilla battles ending.
 */
namespace Events
{
    public class BattleFlotillasEndedEvent : EventManager.IEvent
    {
        public BattleFlotillasEndedEvent()
        {
        }
    }
}
