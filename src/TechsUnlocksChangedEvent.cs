/*
 * Event holding a copied list of unlock strings, so later changes to the passed collection don't
 * alter it.
 */
using System.Collections.Generic;

public class TechsUnlocksChangedEvent : EventManager.IEvent
{
    public List<string> UnlockList { get; }

    public TechsUnlocksChangedEvent(ICollection<string> unlockList)
    {
        UnlockList = new List<string>(unlockList);
    }
}
