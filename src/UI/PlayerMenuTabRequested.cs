/*
 * Event that carries the tab type; PlayerMenu switches to that tab when it receives it.
 */
namespace UI
{
    public class PlayerMenuTabRequested : EventManager.IEvent
    {
        public PlayerMenuTabRequested(PlayerMenuTabType type)
        {
            Type = type;
        }

        public PlayerMenuTabType Type { get; }
    }
}
