/*
 * Calls subscribed callbacks about once per second on two separate schedules: one on scaled game
 * time and one on unscaled real time. Each schedule runs its list from last to first, and any
 * callback that throws is removed. Subscribe chooses the list and defaults to real time.
 * Unsubscribe removes a callback from both lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    public class TimerUpdater : MonoBehaviour
    {
        private readonly List<Action> _callbacks = new List<Action>();
        private readonly List<Action> _realtimeCallbacks = new List<Action>();

        private float _nextInvoke;
        private float _nextRealtimeInvoke;

        private int _index;

        private void OnEnable()
        {
            _nextInvoke = Time.time;
            _nextRealtimeInvoke = Time.unscaledDeltaTime;
        }

        private void Update()
        {
            if (Time.time >= _nextInvoke)
            {
                _index = _callbacks.Count - 1;
                // Walking backwards lets RemoveAt drop a throwing callback without shifting any
                // entry still to be visited.
                while (_index >= 0)
                {
                    try
                    {
                        _callbacks[_index].Invoke();
                    }
                    catch (Exception)
                    {
                        // The exception is swallowed; the failed callback is not called again
                        // unless it subscribes anew.
                        _callbacks.RemoveAt(_index);
                    }
                    _index--;
                }
                // Time.time is scaled, so this schedule slows or stops with Time.timeScale, while
                // the one below uses unscaled time.
                _nextInvoke = CalculateNextInvoke(Time.time, _nextInvoke);
            }

            if (Time.unscaledTime >= _nextRealtimeInvoke)
            {
                _index = _realtimeCallbacks.Count - 1;
                while (_index >= 0)
                {
                    try
                    {
                        _realtimeCallbacks[_index].Invoke();
                    }
                    catch (Exception)
                    {
                        _realtimeCallbacks.RemoveAt(_index);
                    }
                    _index--;
                }
                _nextRealtimeInvoke = CalculateNextInvoke(Time.unscaledTime, _nextRealtimeInvoke);
            }
        }

        /// <summary>
        /// Steps one second from the last due time to keep a steady beat, but after a lag of more
        /// than 2 seconds it restarts from now instead of catching up: due 10, now 10.4 gives 11;
        /// due 10, now 13.5 gives 14.5.
        /// </summary>
        private static float CalculateNextInvoke(float currentTime, float nextInvoke)
        {
            if (currentTime - nextInvoke > 2f)
                return currentTime + 1f;

            return nextInvoke + 1f;
        }

        public void Subscribe(Action callback, bool realtime = true)
        {
            if (callback == null)
                return;

            if (realtime)
            {
                // Duplicates are ignored, so a callback runs at most once per tick in each list.
                if (!_realtimeCallbacks.Contains(callback)) _realtimeCallbacks.Add(callback);
            }
            else
            {
                if (!_callbacks.Contains(callback)) _callbacks.Add(callback);
            }
        }

        public void Unsubscribe(Action callback)
        {
            if (callback == null)
                return;
            _callbacks.Remove(callback);
            _realtimeCallbacks.Remove(callback);
        }
    }
}
