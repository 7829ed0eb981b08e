/*
 * Shows a reward-video button only once the player's level reaches the configured minimum and the
 * first-time flow is finished. While the ad service allows a rewarded video, the button is
 * clickable and the countdown is hidden. Otherwise the button is greyed out and a timer shows the
 * seconds until reset. The timer text is refreshed on each tick. Clicking plays a rewarded video.
 * A successful view sends a reward grant request to the server; a failed one prepares the next
 * video.
 */
using System;
using Services;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI {
    [RequireComponent(typeof(Button))]
    public class ShowRewardVideo : MonoBehaviour {
        [SerializeField] private Text _timer;
        [SerializeField] private GameObject _textBase;
    
        [Inject]
        private readonly AdvertisingManager _advertisingManager;
    
        [Inject]
        private readonly FirstTimeFlow _firstTimeFlow;
    
        [Inject]
        private readonly ServerManager _serverManager;
    
        [Inject]
        private readonly TimerUpdater _timerUpdater;
    
        [Inject]
        private readonly Data.PlayerData _playerData;
    
        [Inject]
        private readonly Advertisement.AdService _adService;

        [Inject]
        private readonly Settings _settings;
    
        private Button _button;

        private void Awake() {
            _button = GetComponent<Button>();
            // Click and data-change subscriptions live for the whole object lifetime and are
            // removed in OnDestroy.
            _button.onClick.AddListener(ShowVideo);
            _playerData.PlayerLevelChanged += Refresh;
            _playerData.AdDataChanged += Refresh;
        }

        /// <summary>
        /// The tick subscription is added here and removed in OnDisable, so a disabled button gets no
        /// ticks. Data events are kept from Awake to OnDestroy so a change can show the button again.
        /// </summary>
        private void OnEnable() {
            _timerUpdater.Subscribe(OnTick, true);
        }

        private void Start() {
            Refresh();
        }

        private void OnDisable() {
            _timerUpdater.Unsubscribe(OnTick);
        }

        private void OnDestroy() {
            _playerData.PlayerLevelChanged -= Refresh;
            _playerData.AdDataChanged -= Refresh;
        }

        private void Refresh() {
            // Visibility and the interactable state are recomputed together, so any level or
            // ad-data change keeps both in step.
            var isAllowed = _playerData.PlayerLevel >= _settings.RewardedVideoMinHeroLevel;
            // This can deactivate the object itself, which fires OnDisable and drops the
            // tick subscription until something re-enables it.
            gameObject.SetActive(isAllowed && _firstTimeFlow.IsCompleted());

            if (_adService.IsRewardVideoAllowed) {
                _button.interactable = true;
                _timer.gameObject.SetActive(false);
                
                _textBase.SetActive(false);
                return;
            }

            _button.interactable = false;
            
            _textBase.SetActive(true);
            _timer.gameObject.SetActive(true);
            _timer.text = _adService.SecondsToReset.TimeToString();
        }

        /// <summary>
        /// Only rewrites the countdown text. Making the button interactable again is left to
        /// Refresh, which runs on AdDataChanged.
        /// </summary>
        private void OnTick() {
            if (_adService.IsRewardVideoAllowed) return;
            _timer.text = _adService.SecondsToReset.TimeToString();
        }

        private void ShowVideo() {
            _advertisingManager.ShowRewardedVideo(EndShowRewardedVideo);
            TrackerManager.Instance.SendEvent(TrackEventName.TE_VideoRewardedOpen);
        }

        /// <summary>
        /// A true result means the video completed and the server is asked to grant the reward; on
        /// false another video is prepared instead.
        /// </summary>
        private void EndShowRewardedVideo(bool result) {
            if (result) {
                _serverManager.Send(new Server.Request.GrantAdRewardRequest());
            }
            else {
                _advertisingManager.PrepareRewardedVideo();
            }
        }
    }
}
