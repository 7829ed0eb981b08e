/*
 * Sends a TimersLoadedEvent whose list holds ten zeros followed by the serialized timer, truncated
 * to an integer.
 */
using System.Linq;
using UnityEngine;

public class TestRepairShipPush : MonoBehaviour
{
    [SerializeField] private float timer;

    public void SendEvent()
    {
        var newEvent = new TimersLoadedEvent();
        newEvent.Timers = Enumerable.Repeat(0, 10).Concat(new int[] { (int) timer }).ToList();

        EventManager.Send(newEvent);
    }
}
