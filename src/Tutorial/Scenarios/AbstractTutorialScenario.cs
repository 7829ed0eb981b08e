/*
 * Runs a one-time scripted tutorial for subclasses that supply the id, the start condition and the
 * step coroutine. Awake calls Subscribe and OnEnable calls TryStart, but each only does so while
 * the scenario is enabled, not started, not completed and not above the maximum level. TryStart
 * checks the level range, CanStart, whether another tutorial is running and any open popups, then
 * asks TutorialManager to start it. TutorialCoroutine records completion on the server first, runs
 * the subclass steps, and then Complete unlocks the UI, tells the manager, unsubscribes and
 * destroys the object.
 */
using System;
using System.Collections;
using System.Linq;
using Data;
using IntegrationTests.Finders;
using UI;
using UI.Controls;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Tutorial.Scenarios
{
    public abstract class AbstractTutorialScenario : MonoBehaviour
    {
        [SerializeField]
        private bool _enabled = true;
        [Inject]
        protected readonly PlayerData Player = default;
        [Inject]
        protected readonly UIManager UIManager = default;
        [Inject]
        protected readonly PopupManager PopupManager = default;
        [Inject]
        protected readonly TutorialManager TutorialManager = default;

        /// <summary>
        /// Holds the coroutine that waits for popups to close. It is stopped at the start of every
        /// TryStart and in Complete, so only one wait is pending at a time.
        /// </summary>
        private Coroutine _popupWaiting = null;
        /// <summary>
        /// Set only when TutorialManager accepts the start, and never reset. Later triggers are
        /// ignored, and the object is destroyed when the tutorial completes.
        /// </summary>
        private bool _started = false;

        public abstract string TutorialId { get; }
        
        /// <summary>
        /// When true, the start is put off while any popup other than a timeout popup is open.
        /// </summary>
        protected virtual bool WaitForPopup => true;
        protected abstract bool CanStart();
        protected abstract IEnumerator TutorialCoroutineInternal();
        public bool IsEnabled => _enabled;
        /// <summary>
        /// Compares each id in the player's completed list with TutorialId for an exact match.
        /// </summary>
        public bool IsCompleted => Player.TutorialData.CompletedTutorials.Any(x => x == TutorialId);
        /// <summary>
        /// The bounds are inclusive and by default impose no limit. For example, with
        /// MinPlayerLevel 5 a level-4 player is rejected in TryStart but not in Awake.
        /// </summary>
        protected virtual int MinPlayerLevel => 0;
        protected virtual int MaxPlayerLevel => int.MaxValue;

        private void Awake()
        {
            // Only the upper level bound is checked here. A player below the minimum level still
            // gets subscribed, so a later trigger can call TryStart once the level is reached.
            if (!IsEnabled || _started || IsCompleted
                || Player.PlayerLevel > MaxPlayerLevel)
            {
                return;
            }

            Subscribe();
        }

        private void OnEnable()
        {
            if (!IsEnabled || _started || IsCompleted ||
                Player.PlayerLevel > MaxPlayerLevel)
            {
                return;
            }

            TryStart();
        }

        private void OnDestroy()
        {
            Unsubscribe();
        }

        /// <summary>
        /// The server completion request comes before the steps run, and WaitUntil blocks until its
        /// callback sets the flag. If the callback never fires, the steps never run.
        /// </summary>
        public IEnumerator TutorialCoroutine()
        {
            bool requestCompleted = false;
            TutorialManager.ServerCompleteTutorial(this, () => { requestCompleted = true; });
            yield return new WaitUntil(() => requestCompleted);
            yield return TutorialCoroutineInternal();
            Complete();
        }

        private void Complete()
        {
            // Unlocking comes first so that the UI is not left locked. Destroy later triggers
            // OnDestroy, which calls Unsubscribe a second time.
            Unlock();
            SafeStop(_popupWaiting);
            TutorialManager.ClientCompleteTutorial(this);
            Unsubscribe();
            Destroy(gameObject);
        }

        protected virtual void Subscribe()
        {
            
        }

        protected virtual void Unsubscribe()
        {
            
        }

        protected void TryStart()
        {
            // Cancels any pending popup wait, so repeated triggers do not stack retries.
            SafeStop(_popupWaiting);
            if (_started)
            {
                return;
            }

            var level = Player.PlayerLevel;
            if (level < MinPlayerLevel || level > MaxPlayerLevel)
            {
                return;
            }

            if (!CanStart() || TutorialManager.IsTutorialRunning)
            {
                return;
            }

            if (WaitForPopup && PopupManager.IsAnyPopupOpenedExceptTimeout())
            {
                // WaitWhile checks the popup condition every frame. When no popup is left open,
                // TryStart runs again and repeats every check from the top.
                WaitWhile(ref _popupWaiting, PopupManager.IsAnyPopupOpenedExceptTimeout, TryStart);
                return;
            }

            if (TutorialManager.TryStartTutorial(this))
            {
                _started = true;
                // Once started, triggers are detached so they cannot call TryStart again.
                Unsubscribe();
            }
        }

        /// <summary>
        /// The coroutine is passed by ref so that the caller's field is replaced with the newly
        /// started one.
        /// </summary>
        private void WaitWhile(ref Coroutine coroutine, Func<bool> condition, Action onComplete)
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }

            coroutine = StartCoroutine(Wait(new WaitWhile(condition), onComplete));
        }

        private IEnumerator Wait(IEnumerator waiter, Action onComplete)
        {
            yield return waiter;
            onComplete?.Invoke();
        }

        #region Utility
        private void SafeStop(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
        }
        
        protected void Log(string message)
        {
        }

        protected void LockExceptRef(string tutorialId)
        {
            // Looks up the component reference registered under the id and passes its Value to
            // UIManager.Lock.
            TutorialComponentRef finderResult = Finder.TutorialComponentRef(tutorialId).Find(true);
            UIManager.Lock(finderResult.Value);
        }

        protected void LockExcept(IUIElement element)
        {
            UIManager.Lock(element);
        }

        protected void LockAll()
        {
            UIManager.LockAll();
        }

        protected void Unlock()
        {
            UIManager.Unlock();
        }
        #endregion
    }
}
