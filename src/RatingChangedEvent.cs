/// <summary>
/// Event with a single public integer rating field.
/// </summary>
public class RatingChangedEvent : EventManager.IEvent
{
    public int Rating;
}
