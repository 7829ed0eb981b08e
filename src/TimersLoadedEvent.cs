/*
 * Event with a list of ints that starts empty rather than null.
 */
using System.Collections.Generic;

public class TimersLoadedEvent : EventManager.IEvent
{
    public List<int> Timers = new List<int>();
}
