/*
 * Event with no payload, sent whenever daily quest data has been refreshed.
 */
namespace DailyQuests
{
    public class DailyQuestDataUpdated : EventManager.IEvent
    {
    }
}
