/*
 * Counts its delay down each frame; once below zero it sends the stored event through EventManager
 * and destroys its own GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayedEventSender : MonoBehaviour
{
    public EventManager.IEvent evnt;
    public float delay;

    void Start()
    {
        StartCoroutine(SendEventCoroutine());
    }

    private IEnumerator SendEventCoroutine()
    {
        while (true)
        {
            delay -= Time.deltaTime;
            if (delay < 0)
            {
                EventManager.Send(evnt);
                Destroy(gameObject);
                break;
            }
            // Waiting for end of frame lets the next pass subtract that frame's deltaTime.
            yield return new WaitForEndOfFrame();
        }
    }
}
