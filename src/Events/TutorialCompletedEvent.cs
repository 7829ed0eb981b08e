/*
 * Event carrying the id string of the tutorial that was just completed.
 */
namespace Events
{
    public class TutorialCompletedEvent : EventManager.IEvent
    {
        public string TutorialId { get; }

        public TutorialCompletedEvent(string id)
        {
            TutorialId = id;
        }
    }
}
