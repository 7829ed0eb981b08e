/*
 * Shows ads through assistant objects. On Awake it builds rewarded and interstitial assistants,
 * each given a list holding one Unity Ads manager component added to this GameObject; the offer
 * wall assistant is built on first use with a Fyber manager. Show methods forward requests to the
 * assistants and hand the result to caller callbacks, while placements go straight to the injected
 * wrapper.
 */
using System;
using System.Collections.Generic;
using Advertisement;
using Data;
using UnityEngine;
using Zenject;

public class AdvertisingManager : MonoBehaviour, IPromoPlacements
{
    private Action<bool> _onVideoShowEnd;

    private RewardedAssistantAdManager _rewardedAdAssistant;
    private InterstitialAssistantAdManager _interstitialAdAssistant;
    private OfferWallAssistantAdManager _offerWallAssistant;

    [Inject] private readonly UnityAdsWrapper _unityAdsWrapper;
    [Inject] private readonly PlayerData _playerData;
    [Inject] private readonly IInstantiator _instantiator;

    public bool IsRewardedVideoShowing { get; private set; }

    /// <summary>
    /// Premium players are reported as not needing interstitials.
    /// </summary>
    public bool NeedShowInterstitial => !_playerData.IsPremium;

    private void Awake()
    {
        _onVideoShowEnd = null;

        _rewardedAdAssistant =
            Instantiate<RewardedAssistantAdManager>(CreateAdManagers(AdType.RewardedVideo));

        _interstitialAdAssistant =
            Instantiate<InterstitialAssistantAdManager>(CreateAdManagers(AdType.Interstitial));
    }
    
    /// <summary>
    /// Passes the manager list as an extra constructor argument to Zenject, which resolves the rest
    /// of T's dependencies from the container.
    /// </summary>
    private T Instantiate<T>(IEnumerable<IAdManager> managers)
    {
        return _instantiator.Instantiate<T>(new IEnumerable<IAdManager>[] {managers});
    }

    private List<IAdManager> CreateAdManagers(AdType adType)
    {
        return new List<IAdManager>()
        {
            CreateAdManager<UnityAdsAdManager>(adType)
        };
    }

    /// <summary>
    /// The manager is added as a component on this GameObject and initialised for one ad type
    /// before use.
    /// </summary>
    private IAdManager CreateAdManager<T>(AdType adType) where T : AbstractAdManager
    {
        var adManager = gameObject.AddComponent<T>();
        adManager.Init(adType);
        return adManager;
    }

    /// <summary>
    /// Прелоуд интеристишала
    /// </summary>
    public void PrepareInterstitial()
    {
        _interstitialAdAssistant.PreloadAd();
    }

    /// <summary>
    /// Показ интерстиша
    /// </summary>
    public void ShowInterstitial(Action<bool> afterShowAction)
    {
        PauseAudio(true);
        // The callback is invoked directly, so callers must pass a non-null action here, unlike
        // the rewarded and offer-wall paths.
        _interstitialAdAssistant.Request(answer =>
        {
            PauseAudio(false);
            afterShowAction.Invoke(answer);
        });
    }

    /// <summary>
    /// Прелоуд видеорекламы
    /// </summary>
    public void PrepareRewardedVideo()
    {
        _rewardedAdAssistant.PreloadAd();
    }

    /// <summary>
    /// Показ видеорекламы
    /// </summary>
    public void ShowRewardedVideo(Action<bool> afterShowAction = null)
    {
        // Only one callback is held; a second call before the first video ends replaces it.
        _onVideoShowEnd = afterShowAction;
        IsRewardedVideoShowing = true;
        PauseAudio(true);
        _rewardedAdAssistant.Request(RewardedVideoShowEnded);
    }

    private void RewardedVideoShowEnded(bool result)
    {
        IsRewardedVideoShowing = false;
        PauseAudio(false);
        _onVideoShowEnd?.Invoke(result);
        _onVideoShowEnd = null;
        DebugWrapper.Log("ADS_ShowRewardedVideo_END");
        // After each rewarded video ends, the next one is preloaded.
        PrepareRewardedVideo();
    }
    
    private static void PauseAudio(bool pause)
    {
    }
    /// <summary>
    /// Show offer walls
    /// </summary>
    public void ShowOfferWall(Action<bool> afterShowAction = null)
    {
        // Created on the first call and reused afterwards.
        if (_offerWallAssistant == null)
        {
            Debug.Log("init offerwall");
            var managers = new List<IAdManager>()
            {
                CreateAdManager<FyberAdManager>(AdType.OfferWall),
            };
            _offerWallAssistant = Instantiate<OfferWallAssistantAdManager>(managers);
        }

        _offerWallAssistant.Request(b => { afterShowAction?.Invoke(b); });
    }

    public void ShowPlacement(string id, Action<string> onComplete = null)
    {
        // Null or empty ids are ignored without invoking onComplete.
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        Debug.Log("show placement: " + id);

        _unityAdsWrapper.ShowPlacement(id, onComplete);
    }

    
}
