/*
 * Event without payload; its type alone signals a completed parameter upgrade.
 */
namespace Events
{
    public class ParameterUpgradeCompletedEvent : EventManager.IEvent
    {
        public ParameterUpgradeCompletedEvent()
        {
        }
    }
}
