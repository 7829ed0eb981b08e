/*
 * Event carrying the identifier string of the tech that was unlocked.
 */
namespace Events
{
    public class TechUnlockedEvent : EventManager.IEvent
    {
        public string Tech { get; private set; }

        public TechUnlockedEvent(string tech)
        {
            Tech = tech;
        }
    }
}
