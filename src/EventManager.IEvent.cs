public partial class EventManager
{
    /// <summary>
    /// Empty marker interface implemented by event payload classes such as ExplosionOccuredEvent.
    /// </summary>
    public interface IEvent
    {
    }
}
