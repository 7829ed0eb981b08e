/// <summary>
/// Event with success and canceled flags, both false unless set.
/// </summary>
public class SocialLoginEvent : EventManager.IEvent
{
    public bool Success;
    public bool Canceled;
}
