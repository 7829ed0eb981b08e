/// <summary>
/// Event carrying the radius of an explosion that occurred.
/// </summary>
public class ExplosionOccuredEvent : EventManager.IEvent
{
    public float explosionRadius;
}
