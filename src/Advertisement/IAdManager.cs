/*
 * Contract for an ad source: Init selects the ad type and says whether it is served, RequestAd
 * fetches, PlayAd shows, and each reports through the optional callbacks.
 */
namespace Advertisement
{
    public interface IAdManager
    {
        AdManagerType Type { get; }
        AdManagerStatus Status { get; }
        bool Init(AdType adType);
        void PlayAd(AdType adType, OnAdSuccess onSuccess = null, OnAdFailure onFailure = null);
        void RequestAd(AdType adType, OnAdSuccess onRequestSuccess = null, OnAdFailure onFailure = null);
        void Rename(string newName);
        void Reset();
    }
}
