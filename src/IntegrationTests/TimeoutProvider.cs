/*
 * Runs per-step timeouts as coroutines on a lazily created GameObject that survives scene loads.
 * Each TestStep may hold one pending timeout at a time. AddTimeout starts a wait; when it elapses,
 * the entry is dropped before the callback runs. RemoveTimeout and RemoveAll stop pending waits
 * without calling back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IntegrationTests.Steps;
using UnityEngine;

namespace IntegrationTests
{
    public class TimeoutProvider : MonoBehaviour
    {
        private static TimeoutProvider _instance;
        public static TimeoutProvider Instance
        {
            get
            {
                // Unity's null comparison also catches a destroyed instance, in which case a new
                // GameObject is created.
                if (_instance == null)
                {
                    var go = new GameObject("TimeoutProvider");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<TimeoutProvider>();
                }

                return _instance;
            }
        }

        private readonly IDictionary<TestStep, Coroutine> _timeouts = new Dictionary<TestStep, Coroutine>();

        public void AddTimeout(TestStep requester, float time, Action callback, bool realtime = false)
        {
            // A second registration for the same step throws; call RemoveTimeout first to restart
            // it.
            if (_timeouts.ContainsKey(requester))
            {
                throw new ArgumentException("Timeout for this requester already registered!");
            }

            _timeouts[requester] = StartCoroutine(TimeoutCoroutine(requester, time, callback, realtime));
        }

        public void RemoveTimeout(TestStep requester)
        {
            if (_timeouts.ContainsKey(requester))
            {
                var routine = _timeouts[requester];
                if (routine != null)
                {
                    StopCoroutine(routine);
                }

                _timeouts.Remove(requester);
            }
        }

        private IEnumerator TimeoutCoroutine(TestStep requester, float time, Action callback, bool realtime = false)
        {
            if (realtime)
            {
                yield return new WaitForSecondsRealtime(time);
            }
            else
            {
                yield return new WaitForSeconds(time);
            }

            // Removed before invoking so the callback can register a new timeout for the same step
            // without hitting the duplicate check.
            _timeouts.Remove(requester);
            callback?.Invoke();
        }

        public void RemoveAll()
        {
            foreach (var pair in _timeouts)
            {
                var value = pair.Value;
                if (value != null)
                {
                    StopCoroutine(value);
                }
            }

            _timeouts.Clear();
        }
    }
}
