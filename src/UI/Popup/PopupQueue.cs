/*
 * Shows popups one at a time from a first-in, first-out queue of factories, and runs finish
 * callbacks once the queue is empty. Add wraps each factory so that the created popup's Closed
 * event clears the current slot and moves on through NextQueue. CheckQueue starts the next popup
 * whenever the slot is empty. The shared field _currentQueuePopup decides whether anything is
 * showing. Finish callbacks can fire from either path once nothing is left to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using ModestTree;
using UnityEngine;

namespace UI.Popup
{
    internal class PopupQueue
    {
        private readonly Queue<Factory<Popup>> _queue = new Queue<Factory<Popup>>();
        /// <summary>
        /// This is a HashSet, so the same delegate registered twice before the queue empties runs
        /// only once.
        /// </summary>
        private readonly HashSet<Action> _finishCallbacks = new HashSet<Action>();

        private Popup _currentQueuePopup;

        private void OnQueueFinish()
        {
            // The set is copied and cleared before any callback runs, so a callback that registers
            // new finish callbacks or adds popups does not change the set being looped over.
            var callbacks = _finishCallbacks.ToArray();
            _finishCallbacks.Clear();

            foreach (var callback in callbacks)
            {
                SafeCall(callback);
            }
        }

        //Exception-safe call to be sure, all callbacks will be called
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SafeCall([NotNull] Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        private void NextQueue()
        {
            _currentQueuePopup = null;
            if (_queue.Count == 0)
            {
                OnQueueFinish();
                return;
            }

            CheckQueue();
        }

        private void CheckQueue()
        {
            if (_currentQueuePopup != null)
            {
                return;
            }

            // A factory that returns null is skipped, and the loop keeps dequeuing until one
            // returns a popup or the queue is empty.
            while (_queue.Count > 0 && _currentQueuePopup == null)
            {
                var factory = _queue.Dequeue();
                _currentQueuePopup = factory?.Invoke();
            }

            if (_queue.Count == 0 && _currentQueuePopup == null)
            {
                OnQueueFinish();
            }
        }

        public void Add<T>([NotNull] IList<Func<T>> factories, Action onLastComplete = null) where T : Popup
        {
            if (factories.Count == 0)
            {
                onLastComplete?.Invoke();
                return;
            }

            for (var i = 0; i < factories.Count; i++)
            {
                // Only the last factory carries onLastComplete. It fires when that popup closes,
                // and never if that factory returns null.
                var isLast = i == factories.Count - 1;
                Add(factories[i], isLast ? onLastComplete : null);
            }
        }

        public void Add<T>([NotNull] Func<T> factory, Action onClose = null) where T : Popup
        {
            _queue.Enqueue(() =>
            {
                var pop = factory();

                void OnPopupClosed()
                {
                    if (pop != null)
                    {
                        pop.Closed -= OnPopupClosed;
                        // onClose runs before NextQueue, while _currentQueuePopup still holds this
                        // popup. So a popup added from onClose is not started by Add's CheckQueue;
                        // NextQueue starts it right after.
                        onClose?.Invoke();
                    }

                    NextQueue();
                }

                if (pop != null)
                {
                    pop.Closed += OnPopupClosed;
                }

                return pop;
            });

            CheckQueue();
        }

        public void AddFinishCallback([CanBeNull] Action callback)
        {
            if (callback == null)
            {
                return;
            }

            // all popup already showed
            if (_currentQueuePopup == null && _queue.IsEmpty())
            {
                callback();
                return;
            }

            _finishCallbacks.Add(callback);
        }

        /// <summary>
        /// Lambdas that return a T are stored in the queue as this delegate type.
        /// </summary>
        private delegate T Factory<out T>() where T : Popup;
    }
}
