/*
 * Drives a single ad network's load-and-play cycle for one component, tracked through Status.
 * RequestAd does one of three things: it answers at once when an ad is already Ready, it only
 * swaps the callbacks while a load is Preloading, and otherwise it clears the flags and starts a
 * coroutine. That coroutine polls once per frame for the IsRequestSuccess and IsFailure flags that
 * the subclass sets after RequestInit. PlayAd stores the play callbacks and hands off to
 * PlayAdInternal, and the subclass ends the play through OnAdSuccess or OnFail. Reset returns the
 * manager to None and drops every callback.
 */
using System.Collections;
using UnityEngine;

namespace Advertisement
{
    public abstract class AbstractAdManager : MonoBehaviour, IAdManager
    {
        public abstract AdManagerType Type { get; }
        public AdManagerStatus Status { get; protected set; }

        private Coroutine _requestCoroutine;

        /// <summary>
        /// Set by the subclass when a load fails. It is read each frame by RequestCoroutine and
        /// cleared by Init before every fresh request.
        /// </summary>
        protected bool IsFailure;

        protected bool IsRequestSuccess;

        protected OnAdFailure OnFailure;

        protected OnAdSuccess OnRequestSuccess;

        protected OnAdSuccess OnSuccess;

        public abstract bool Init(AdType adType);
        
        /// <summary>
        /// OnFailure is shared between loading and playing, so this call replaces any failure
        /// callback left from RequestAd. The subclass must finish the play through OnAdSuccess or
        /// OnFail for the callbacks to fire.
        /// </summary>
        public void PlayAd(AdType adType, OnAdSuccess onSuccess = null, OnAdFailure onFailure = null)
        {
            Log($"{Type}.PlayAd({adType})");

            OnSuccess = onSuccess;
            OnFailure = onFailure;
            Status = AdManagerStatus.Playing;

            PlayAdInternal(adType);
        }
        
        public void RequestAd(AdType adType, OnAdSuccess onRequestSuccess = null, OnAdFailure onFailure = null)
        {
            // With an ad already loaded, no load starts; the caller is told synchronously, and the
            // OnRequestSuccess field is left unchanged.
            if (Status == AdManagerStatus.Ready)
            {
                Log($"{Type}.Request{adType}() success");
                onRequestSuccess?.Invoke(Type);
            }
            else if (Status == AdManagerStatus.Preloading)
            {
                // A load is already in flight, so only the callbacks are replaced; the earlier
                // caller will not be notified.
                Log($"{Type}.Request{adType}() override");
                OnRequestSuccess = onRequestSuccess;
                OnFailure = onFailure;
            }
            else
            {
                // Any other status (None, Failed, Finished, Playing) starts a new load. Init runs
                // first so the coroutine's first check does not see flags left over from an
                // earlier load.
                Log($"{Type}.Request{adType}()");
                Init(onRequestSuccess, onFailure);
                RequestAdInternal(adType);
            }
        }

        public void Rename(string newName)
        {
            name = newName;
        }
        
        /// <summary>
        /// Stops any running request coroutine through Unsubscribe. With Status back to None, the
        /// next RequestAd starts a fresh load.
        /// </summary>
        public void Reset()
        {
            Status = AdManagerStatus.None;
            OnRequestSuccess = null;
            OnFailure = null;
            OnSuccess = null;
            Unsubscribe();
        }

        protected virtual void RequestAdInternal(AdType adType)
        {
            _requestCoroutine = StartCoroutine(RequestCoroutine(adType));
        }

        protected abstract void PlayAdInternal(AdType adType);

        private IEnumerator RequestCoroutine(AdType adType)
        {
            Log($"{Type}.RequestCoroutine({adType})");
            
            RequestInit(adType);

            // Success is checked before failure, so if both flags are set in the same frame the
            // load counts as a success.
            while (true)
            {
                if (IsRequestSuccess)
                {
                    RequestSuccess();
                    yield break;
                }

                if (IsFailure)
                {
                    Log($"{Type}.requestFailure");
                    OnFail(adType, AdError.NoAd);
                    yield break;
                }

                yield return null;
            }
        }

        protected abstract void RequestInit(AdType adType);
        
        protected virtual void Unsubscribe()
        {
            if (_requestCoroutine != null)
            {
                StopCoroutine(_requestCoroutine);
            }
        }

        private void Init(OnAdSuccess onRequestSuccess, OnAdFailure onFailure)
        {
            OnRequestSuccess = onRequestSuccess;
            OnFailure = onFailure;

            Status = AdManagerStatus.Preloading;
            IsRequestSuccess = false;
            IsFailure = false;
        }

        protected void Log(string message)
        {
        }

        /// <summary>
        /// Status becomes Ready before the callback runs, so a callback that inspects manager
        /// statuses already sees this one as Ready.
        /// </summary>
        private void RequestSuccess()
        {
            Log($"{Type}.requestSuccess");
            Unsubscribe();
            Status = AdManagerStatus.Ready;
            OnRequestSuccess?.Invoke(Type);
        }

        /// <summary>
        /// Status becomes Failed before the callback runs, so a listener that checks whether all
        /// managers failed counts this one.
        /// </summary>
        protected void OnFail(AdType adType, AdError error)
        {
            Unsubscribe();
            Status = AdManagerStatus.Failed;
            OnFailure?.Invoke(Type, error);
        }
        
        protected void OnAdSuccess(string message = "")
        {
            Log($"{Type}.OnAdSuccess(): {message}");
            Unsubscribe();
            Status = AdManagerStatus.Finished;
            OnSuccess?.Invoke(Type);
        }
    }
}
