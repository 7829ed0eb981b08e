/*
 * Coordinates every ad network that accepts one ad type. Requests go to all networks at once, and
 * the first acceptable answer is played. Request shows a load popup, stores the caller's
 * callbacks, starts a 30-second countdown and asks every manager to load. The managers' callbacks
 * then choose which one plays, based on CurrentPriority and on the statuses of the other managers.
 * The play result hides the popup and calls the caller's success or failure callback. PreloadAd
 * warms up idle managers in the background, and the subclasses only fix the ad type and whether
 * loading can be cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UI.Popup;
using Zenject;

namespace Advertisement
{
    public abstract class AssistantAdManager
    {
        public abstract AdType Type { get; }

        protected AdManagerType DefaultPriority { get; }

        protected readonly List<IAdManager> Managers;

        protected readonly Queue<AdManagerType> Priorities;

        protected AdManagerType CurrentPriority;
        
        protected readonly PopupManager PopupManager;
        
        /// <summary>
        /// Only PreloadAd checks this state; the request paths set it but never test it.
        /// </summary>
        private State _currentState = State.Idle;

        /// <summary>
        /// Becomes true once a manager has been picked to play, so later load callbacks from the
        /// other managers are ignored.
        /// </summary>
        private bool _isRequestSuccess;

        /// <summary>
        /// Set when the countdown completes, which also makes late load callbacks do nothing.
        /// </summary>
        private bool _isRequestTimedOut;

        private Action _onFailure;

        private Action _onSuccess;

        private Action _onCancel;

        private Tween _requestCountdown;

        /// <summary>
        /// Managers whose Init fails for this ad type are dropped for good. Each kept manager is
        /// renamed, e.g. a Unity manager in the rewarded subclass becomes "UnityAdManager
        /// (RewardedVideo)".
        /// </summary>
        protected AssistantAdManager(IEnumerable<IAdManager> managers, PopupManager popupManager)
        {
            PopupManager = popupManager;
            Managers = managers
                .Where(x => x.Init(Type))
                .ToList();

            foreach (var manager in Managers)
            {
                manager.Rename($"{manager.Type}AdManager ({Type})");
            }
            
            // The queue order follows the kept managers; RequestCyclic rotates it.
            Priorities = new Queue<AdManagerType>(Managers.Select(x => x.Type));
            CurrentPriority = AdManagerType.None;

            DefaultPriority = AdManagerType.Unity;

            // If the Unity manager did not pass Init, the default priority becomes None, which
            // means whichever manager loads first plays.
            if (!Priorities.Contains(DefaultPriority))
            {
                DefaultPriority = AdManagerType.None;
            }
        }

        /// <summary>
        /// Killing the countdown and setting _isRequestSuccess here stops both a timeout and any
        /// other manager's late callback from starting a second play.
        /// </summary>
        private void PlayAd(AdManagerType adManagerType, string overrideMessage = null)
        {
            _requestCountdown.SafeKill();
            var manager = Managers.First(x => x.Type == adManagerType);
            _isRequestSuccess = true;
            _currentState = State.Playing;
            Log(overrideMessage
                ?? $"AdManager{Type}: playing via {manager.Type}");

            manager.PlayAd(Type, OnPlaySuccess, OnPlayFailure);
        }

        private void OnPlaySuccess(AdManagerType managerType)
        {
            Log($"AdManager{Type}: playing via {managerType} was successful");
            _currentState = State.Idle;
            DestroyLoadBar();
            _onSuccess?.Invoke();
        }

        private void OnPlayFailure(AdManagerType managerType, AdError error)
        {
            OnFail(error);
        }

        /// <summary>
        /// Interstitial failures skip the popup and call _onFailure directly. For other types the
        /// error picks a text key, e.g. RequestTimeout gives "%ADS_TIMEOUT%", and _onFailure is
        /// passed to ShowOkPopup as its callback.
        /// </summary>
        private void OnFail(AdError error)
        {
            _currentState = State.Idle;
            _requestCountdown.SafeKill();
            DestroyLoadBar();

            if (Type != AdType.Interstitial)
            {
                var description = error switch
                {
                    AdError.NoAd => "%ADS_NOT_AVAILABLE%",
                    AdError.NativeError => "%ADS_NOT_AVAILABLE%",
                    AdError.RequestTimeout => "%ADS_TIMEOUT%",
                    AdError.CompletionTimeout => "%ADS_TIMEOUT%",
                    AdError.VideoInterrupted => "%ADS_INTERRUPTED%",
                    _ => "%ADS_NOT_AVAILABLE%",
                };
                PopupManager.ShowOkPopup(string.Empty, description, "OK", _onFailure);
            }
            else
            {
                _onFailure?.Invoke();
            }
        }

        /// <summary>
        /// Runs only while Idle, and only for managers that are neither Ready nor already
        /// Preloading. The state returns to Idle on the first load result of any kind, while the
        /// other managers keep loading.
        /// </summary>
        public void PreloadAd()
        {
            if (_currentState != State.Idle)
            {
                return;
            }
            
            var managers = Managers
                .Where(x => x.Status != AdManagerStatus.Ready)
                .Where(x => x.Status != AdManagerStatus.Preloading)
                .ToList();

            if (managers.Count <= 0)
            {
                return;
            }

            Log($"AdManager{Type}: preloading ad");
            _currentState = State.Preloading;

            foreach (var manager in managers)
            {
                manager.RequestAd(Type,
                    managerType =>
                    {
                        OnPreloadingComplete();
                    },
                    (managerType, error) =>
                    {
                        OnPreloadingComplete();
                    });
            }
        }

        /// <summary>
        /// The guard keeps a late preload result from resetting the state after a Request has moved
        /// it to Requesting or Playing.
        /// </summary>
        private void OnPreloadingComplete()
        {
            if (_currentState == State.Preloading)
            {
                _currentState = State.Idle;
            }
        }

        protected virtual bool AllowRequestCancel => true;
        
        private void CreateLoadBar()
        {
            if (AllowRequestCancel)
            {
                PopupManager.ShowCancelableLoadPopup(CancelRequest);
            }
            else
            {
                PopupManager.ShowLoadPopup();
            }
        }

        private void DestroyLoadBar()
        {
            PopupManager.HideLoadPopup();
        }

        private void Log(string message)
        {
        }

        /// <summary>
        /// Both failure and cancel are reported as false.
        /// </summary>
        public void RequestCyclic(Action<bool> onComplete)
        {
            RequestCyclic(() => onComplete(true), () => onComplete(false), () => onComplete(false));
        }
        
        /// <summary>
        /// Rotates the queue, e.g. [Unity, X] uses Unity and becomes [X, Unity], so the next call
        /// prefers X. It needs at least one manager, because Dequeue on an empty queue throws
        /// InvalidOperationException.
        /// </summary>
        public void RequestCyclic(Action onSuccess = null, Action onFailure = null, Action onCancel = null)
        {
            CurrentPriority = Priorities.Dequeue();
            Priorities.Enqueue(CurrentPriority);
            Request(CurrentPriority, onSuccess, onFailure, onCancel);
        }

        public void Request(Action<bool> onComplete)
        {
            Request(() => onComplete(true), () => onComplete(false), () => onComplete(false));
        }

        public void Request(Action onSuccess = null, Action onFailure = null, Action onCancel = null)
        {
            Request(DefaultPriority, onSuccess, onFailure, onCancel);
        }

        public void Request(AdManagerType priority, Action onSuccess = null, Action onFailure = null, Action onCancel = null)
        {
            RequestAd(Type, priority, onSuccess, onFailure, onCancel);
        }
        
        public void RequestSpecificAd(AdManagerType managerType, Action<bool> onComplete)
        {
            RequestSpecificAd(managerType, () => onComplete(true), () => onComplete(false), () => onComplete(false));
        }

        /// <summary>
        /// Asks only the named manager, without a countdown and without changing the state. An
        /// unknown type calls onFailure at once, with no popup.
        /// </summary>
        public void RequestSpecificAd(AdManagerType managerType, Action onSuccess = null, Action onFailure = null, Action onCancel = null)
        {
            if (Managers.All(x => x.Type != managerType))
            {
                Log($"AdManager{Type}: there is no {managerType}");
                onFailure?.Invoke();
                return;
            }
            
            Log($"AdManager{Type}: specific {managerType} request");
            CreateLoadBar();
            _onSuccess = onSuccess;
            _onFailure = onFailure;
            _onCancel = onCancel;
            
            Managers.First(x => x.Type == managerType).RequestAd(Type, OnRequestSpecificSuccess, OnRequestSpecificFailure);
        }

        /// <summary>
        /// The flags are reset before any manager is asked, so results from an earlier request
        /// cannot pick a manager for this one.
        /// </summary>
        private void RequestAd(AdType adType, AdManagerType priority, Action onSuccess = null, Action onFailure = null, Action onCancel = null)
        {
            Log($"AdManager{Type}: requesting, priority {priority}");
            _currentState = State.Requesting;
            CreateLoadBar();
            _onSuccess = onSuccess;
            _onFailure = onFailure;
            _onCancel = onCancel;
            _isRequestSuccess = false;
            _isRequestTimedOut = false;
            CurrentPriority = priority;

            // The countdown starts before the managers are asked because a manager that is already
            // Ready answers synchronously, and PlayAd then kills this countdown.
            StartRequestCountdown();

            foreach (var manager in Managers)
            {
                manager.RequestAd(adType, OnRequestSuccess, OnRequestFailure);
            }
        }

        /// <summary>
        /// Only managers still Preloading are reset; Ready managers keep their loaded ad for a
        /// later request.
        /// </summary>
        public void CancelRequest()
        {
            _currentState = State.Idle;
            _requestCountdown.SafeKill();
            foreach (var manager in Managers)
            {
                if (manager.Status == AdManagerStatus.Preloading)
                {
                    Log($"AdManager{Type}: {manager.Type} cancel");
                    manager.Reset();
                }
            }
            
            _onCancel?.Invoke();
        }

        private void OnRequestSpecificSuccess(AdManagerType managerType)
        {
            PlayAd(managerType, $"AdManager{Type}: playing specific via {managerType}");
        }
        
        private void OnRequestSpecificFailure(AdManagerType managerType, AdError error)
        {
            Log($"AdManager{Type}.OnRequestSpecificFailure(): {managerType}.{error}");
            OnFail(error);
        }

        /// <summary>
        /// The ad plays at once when this manager is the priority or the priority is None.
        /// Otherwise it waits for the preferred manager, unless that manager is absent or has
        /// already Failed. Example: with priority Unity, X succeeds while Unity is preloading, so
        /// nothing plays yet; if Unity then fails, OnRequestFailure plays the Ready X.
        /// </summary>
        private void OnRequestSuccess(AdManagerType managerType)
        {
            Log($"AdManager{Type}.OnRequestSuccess(): {managerType}");
            if (_isRequestSuccess || _isRequestTimedOut)
            {
                return;
            }

            if (CurrentPriority.EqualsAnyOf(managerType, AdManagerType.None))
            {
                PlayAd(managerType);
                return;
            }

            var preferredManager = Managers.FirstOrDefault(x => x.Type == CurrentPriority);
            if (preferredManager == null || preferredManager.Status == AdManagerStatus.Failed)
            {
                PlayAd(managerType);
            }
        }

        /// <summary>
        /// When every manager has failed, the request fails with this error. If the failed manager
        /// was the priority, the first Ready manager plays. Otherwise the code waits until every
        /// manager is Ready or Failed.
        /// </summary>
        private void OnRequestFailure(AdManagerType managerType, AdError error)
        {
            Log($"AdManager{Type}.OnRequestFailure(): {managerType}.{error}");
            if (_isRequestSuccess || _isRequestTimedOut)
            {
                return;
            }

            if (Managers.All(x => x.Status == AdManagerStatus.Failed))
            {
                OnFail(error);
                return;
            }

            if (CurrentPriority.EqualsAnyOf(managerType, AdManagerType.None))
            {
                var currentReadyManager = Managers.FirstOrDefault(x => x.Status == AdManagerStatus.Ready);
                if (currentReadyManager != null)
                {
                    PlayAd(currentReadyManager.Type);
                    return;
                }
            }

            // The all-Failed case has already returned, so at least one manager here is Ready and
            // First cannot throw.
            if (Managers.All(x => x.Status.EqualsAnyOf(AdManagerStatus.Ready, AdManagerStatus.Failed)))
            {
                var readyManager = Managers.First(x => x.Status == AdManagerStatus.Ready);
                PlayAd(readyManager.Type);
            }
        }

        /// <summary>
        /// The tween runs from 0 to 1 over 30.25 s and the value itself is unused. OnRequestUpdate
        /// kills it once a manager has been picked; otherwise completion triggers the timeout.
        /// </summary>
        private void StartRequestCountdown()
        {
            _requestCountdown.SafeKill();
            const int seconds = 30;
            _requestCountdown = DOVirtual.Float(0f, 1f, seconds + 0.25f, OnRequestUpdate)
                .OnComplete(OnRequestTimedOut)
                .Play();
        }
        
        private void OnRequestUpdate(float value)
        {
            if (_isRequestSuccess)
            {
                _requestCountdown.SafeKill();
            }
        }

        /// <summary>
        /// On timeout, any manager already Ready still plays; with none Ready, the request fails
        /// with RequestTimeout.
        /// </summary>
        private void OnRequestTimedOut()
        {
            _isRequestTimedOut = true;

            var readyManager = Managers.FirstOrDefault(x => x.Status == AdManagerStatus.Ready);
            if (readyManager != null)
            {
                PlayAd(readyManager.Type, $"AdManager{Type}: playing after timeout via {readyManager.Type}");
            }
            else
            {
                OnFail(AdError.RequestTimeout);
            }
            
            // Managers still loading are reset, which stops their coroutines and clears their
            // callbacks so they cannot report later.
            foreach (var manager in Managers)
            {
                if (manager.Status == AdManagerStatus.Preloading)
                {
                    Log($"AdManager{Type}: {manager.Type} is timed out, resetting");
                    manager.Reset();
                }
            }
        }

        private enum State
        {
            Idle,
            Requesting,
            Preloading,
            Playing,
        }
    }

    public sealed class RewardedAssistantAdManager : AssistantAdManager
    {
        [Inject]
        public RewardedAssistantAdManager(IEnumerable<IAdManager> managers, PopupManager popupManager):base(managers, popupManager)
        {
        }

        public override AdType Type => AdType.RewardedVideo;
    }

    public sealed class InterstitialAssistantAdManager : AssistantAdManager
    {
        [Inject]
        public InterstitialAssistantAdManager(IEnumerable<IAdManager> managers, PopupManager popupManager): base(managers, popupManager)
        {
        }
        public override AdType Type => AdType.Interstitial;

        /// <summary>
        /// Interstitial loading shows a load popup the user cannot cancel.
        /// </summary>
        protected override bool AllowRequestCancel => false;
    }

    public sealed class OfferWallAssistantAdManager : AssistantAdManager
    {
        [Inject]
        public OfferWallAssistantAdManager(IEnumerable<IAdManager> managers, PopupManager popupManager): base(managers, popupManager)
        {
        }
        public override AdType Type => AdType.OfferWall;
    }
}
