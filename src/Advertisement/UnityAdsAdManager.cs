/*
 * Plays rewarded videos and interstitials through the engine's ads service. Init stores the
 * placement id for the ad type. RequestInit starts a coroutine that reads that placement's state
 * once a frame until it is ready or has failed, and Unsubscribe stops it. PlayAdInternal shows the
 * ad on the same placement and turns the show result into a success or a failure.
 */
using System.Collections;
using UnityEngine.Advertisements;

namespace Advertisement
{
    /// <summary>
    /// Rewarded videos and interstitials from the engine's ads service. A request waits until the
    /// placement has an ad, and fails when it has none to give or after RequestTimeout seconds.
    /// A skipped rewarded video counts as interrupted; a skipped interstitial counts as shown.
    /// </summary>
    public class UnityAdsAdManager : AbstractAdManager
    {
        private const float RequestTimeout = 30f;

        /// <summary>
        /// Kept so that Unsubscribe can stop a poll still running.
        /// </summary>
        private UnityEngine.Coroutine _waitCoroutine;

        public override AdManagerType Type => AdManagerType.Unity;

        protected string PlacementId { get; private set; }

        public override bool Init(AdType adType)
        {
            PlacementId = GetPlacementId(adType);
            // False for a type with no placement here, such as OfferWall, so a caller can tell
            // that this manager cannot serve it.
            return PlacementId != null;
        }

        protected virtual string GetPlacementId(AdType adType)
        {
            switch (adType)
            {
                case AdType.RewardedVideo:
                    return "rewardedVideo";
                case AdType.Interstitial:
                    return "video";
                default:
                    return null;
            }
        }

        protected override void RequestInit(AdType adType)
        {
            _waitCoroutine = StartCoroutine(WaitForAd());
        }

        private IEnumerator WaitForAd()
        {
            var waited = 0f;
            while (!IsRequestSuccess && !IsFailure)
            {
                var state = UnityEngine.Advertisements.Advertisement.GetPlacementState(PlacementId);
                IsRequestSuccess = state == PlacementState.Ready;
                // The timeout uses time summed over earlier frames only, so the failure comes on
                // the first frame after 30 seconds have passed.
                IsFailure = state == PlacementState.NoFill || state == PlacementState.Disabled || waited >= RequestTimeout;
                waited += UnityEngine.Time.unscaledDeltaTime;
                yield return null;
            }
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            // Null until RequestInit has started a poll.
            if (_waitCoroutine != null)
            {
                StopCoroutine(_waitCoroutine);
            }
        }

        protected override void PlayAdInternal(AdType adType)
        {
            UnityEngine.Advertisements.Advertisement.Show(PlacementId, new ShowOptions
            {
                resultCallback = result =>
                {
                    // && binds tighter than ||, so Finished always succeeds, while Skipped
                    // succeeds only when the type is not RewardedVideo.
                    if (result == ShowResult.Finished || result == ShowResult.Skipped && adType != AdType.RewardedVideo)
                    {
                        OnAdSuccess(result.ToString());
                    }
                    else
                    {
                        // Any other result, such as Failed, reports NativeError.
                        OnFail(adType, result == ShowResult.Skipped ? AdError.VideoInterrupted : AdError.NativeError);
                    }
                }
            });
        }
    }
}
