/// <summary>
/// Carries no data; sending it only runs handlers attached to this type.
/// </summary>
public class ShipDestroyedEvent : EventManager.IEvent { }
