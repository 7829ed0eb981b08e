/*
 * Plays the overlay animation for a module parameter upgrade, driven by ModuleService events. When
 * an upgrade starts, the loader moves over the matching parameter panel, a spinner turns, and a
 * percent counter and fill run towards a random target below full. When the result arrives, the
 * counter continues from wherever it reached up to 100% and then shows a localized success or
 * failure status. An error instead closes the overlay at once. After the status is shown, a tap
 * closes the overlay, restores the hidden object, broadcasts ParameterUpgradeCompletedEvent and
 * raises AnimationEnded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Events;
using Extensions;
using UI.ModuleParameterUpgrade;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace Data.Modules
{
    public class ParameterUpgradeTween : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Starts with an empty handler so Invoke works when there are no subscribers.
        /// </summary>
        public event Action AnimationEnded = () => { };

        /// <summary>
        /// False from StartAnimation until StopAnimation, and true while idle.
        /// </summary>
        public bool ClickedToContinue { get; private set; } = true;

        /// <summary>
        /// Given in percent and divided by 100 before the random target is picked.
        /// </summary>
        [SerializeField] private float _minUpgradePercents = 50;
        [SerializeField] private float _maxUpgradePercents = 99;
        [SerializeField] private string _successText = "%SUCCESS%";
        [SerializeField] private string _failedText = "%FAILED%";
        [SerializeField] private float _duration = 0.5f;

        [Header("Colors")]
        [SerializeField] private Color _inProcessColor;
        [SerializeField] private Color _successBackColor;
        [SerializeField] private Color _failedBackColor;

        [SerializeField] private Color _successColor;
        [SerializeField] private Color _failedColor;

        [Header("TargetObjects")]
        [SerializeField] private GameObject _disableOnPlay;
        [SerializeField] private GameObject _fadeBackground;
        [SerializeField] private GameObject _loadingRoot;
        [SerializeField] private Image _parameterBackground;
        [SerializeField] private Transform _loadingCircle;
        [SerializeField] private Text _percents;
        [SerializeField] private Text _status;
        [SerializeField] private Text _tapLabel;
        [SerializeField] private Image _statusPlate;
        [SerializeField] private List<ModuleParameterUpgradePanel> _posForParameters;
        
        [Inject] private Localizer _localizer;

        [Inject] private ModuleService _moduleService;

        private Tween _percentsTween;
        /// <summary>
        /// Last value from the percent tween, in 0..1; ShowStatus resumes from it.
        /// </summary>
        private float _progressValue;
        /// <summary>
        /// Set by OnComplete; taps are ignored until then.
        /// </summary>
        private bool _isEnded;
        /// <summary>
        /// Records that StartAnimation hid _disableOnPlay, so StopAnimation reactivates it only in
        /// that case.
        /// </summary>
        private bool _disabledOnPlay;

        private void Awake()
        {
            _moduleService.ParameterUpgradeStarted += OnParameterUpgradeStarted;
            _moduleService.ParameterUpgradeResultTaken += OnParameterUpgradeResultTaken;
            _moduleService.ErrorOccurredOnParameterUpgrade += OnErrorOccurredOnParameterUpgrade;
        }

        private void OnDestroy()
        {
            _moduleService.ParameterUpgradeStarted -= OnParameterUpgradeStarted;
            _moduleService.ParameterUpgradeResultTaken -= OnParameterUpgradeResultTaken;
            _moduleService.ErrorOccurredOnParameterUpgrade -= OnErrorOccurredOnParameterUpgrade;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_isEnded) StopAnimation();
        }

        /// <summary>
        /// An error skips the status display and closes the overlay directly.
        /// </summary>
        private void OnErrorOccurredOnParameterUpgrade(ShipBuilding.Modules.Module obj)
        {
            StopAnimation();
        }

        private void OnParameterUpgradeResultTaken(ModuleService.ParameterUpgradeResultTakenArgs args)
        {
            ShowStatus(args.Success);
        }

        private void OnParameterUpgradeStarted(ModuleService.ParameterUpgradeStartedArgs args)
        {
            // A match needs both the parameter type and the module key; with no match the loader
            // keeps its previous position.
            var panel =
                _posForParameters.FirstOrDefault(x =>
                    x.ParameterType == args.ParameterType && args.Module.ModuleKey == x.ModuleKey);
            if (panel != null)
            {
                _loadingRoot.transform.position = panel.transform.position;
            }

            // With the defaults of 50 and 99, the target is drawn from 0.5 to 0.99, so the counter
            // stops short of 100% until a result arrives.
            StartAnimation(UnityEngine.Random.Range(_minUpgradePercents / 100, _maxUpgradePercents / 100));
        }
        
        private void StartAnimation(float endPercents)
        {
            if (_disableOnPlay.activeSelf)
            {
                _disabledOnPlay = true;
                _disableOnPlay.SetActive(false);
            }
            
            ClickedToContinue = false;
            _isEnded = false;
            _tapLabel.gameObject.SetActive(true);
            // The label starts invisible and is faded in by OnComplete.
            _tapLabel.SetAlpha(0);
            _fadeBackground.SetActive(true);
            _loadingRoot.SetActive(true);
            _loadingCircle.gameObject.SetActive(true);
            _loadingCircle.DOKill();
            _loadingCircle.transform.localEulerAngles.Set(0, 0, 0);
            // One full turn takes _duration * endPercents and loops incrementally until OnComplete
            // kills it. With _duration 0.5 and a target of 0.8, that is 0.4 s per turn.
            _loadingCircle
                .DOLocalRotate(new Vector3(0, 0, -360), _duration * endPercents, RotateMode.Fast)
                .SetRelative(true)
                .SetLoops(-1, LoopType.Incremental)
                .SetEase(Ease.Linear).Play();
            
            _status.gameObject.SetActive(false);
            _statusPlate.gameObject.SetActive(false);
            _parameterBackground.color = _inProcessColor;
            _parameterBackground.fillAmount = 0;
            _percentsTween.SafeKill();
            _percents.gameObject.SetActive(true);
            _percents.text = "0%";
            _progressValue = 0;
            // The duration scales with the target, so the counter moves at one full range per
            // _duration: going from 0 to 0.8 takes 0.4 s with _duration 0.5.
            _percentsTween = DOVirtual
                .Float(_progressValue, endPercents, _duration * endPercents, OnPercentsUpdate)
                .Play();
        }

        /// <summary>
        /// Used both on error and on a tap after the status is shown. It is the only place that
        /// raises ParameterUpgradeCompletedEvent and AnimationEnded.
        /// </summary>
        private void StopAnimation()
        {
            _tapLabel.gameObject.SetActive(false);
            _fadeBackground.SetActive(false);
            _loadingRoot.SetActive(false);
            _tapLabel.DOKill();
            ClickedToContinue = true;
            if (_disabledOnPlay)
            {
                _disableOnPlay.SetActive(true);
                _disabledOnPlay = false;
            }
            EventManager.Send(new ParameterUpgradeCompletedEvent());
            AnimationEnded.Invoke();
        }

        private void OnPercentsUpdate(float value)
        {
            // A value of 0.734 shows as 73% and fills the background to 0.734.
            _percents.text = $"{Mathf.RoundToInt(value * 100)}%";
            _progressValue = value;
            _parameterBackground.fillAmount = _progressValue;
        }

        private void ShowStatus(bool success)
        {
            _percentsTween.SafeKill();
            // The remaining span keeps the same rate: from progress 0.6 with _duration 0.5, the
            // run to 1 takes 0.2 s. Killing the start tween first means an early result continues
            // from the current progress.
            _percentsTween = DOVirtual.Float(_progressValue, 1, _duration * (1 - _progressValue), OnPercentsUpdate);
            if (success)
            {
                _percentsTween.onComplete = OnSuccess;
            }
            else
            {
                _percentsTween.onComplete = OnFailed;
            }

            _percentsTween.Play();
        }

        /// <summary>
        /// Shared end step for both results: it stops the spinner, shows the status plate, fades
        /// the tap label in over 0.2 s and enables closing by tap.
        /// </summary>
        private void OnComplete()
        {
            _status.gameObject.SetActive(true);
            _loadingCircle.DOKill();
            _loadingCircle.gameObject.SetActive(false);
            _percents.gameObject.SetActive(false);
            _statusPlate.gameObject.SetActive(true);
            _tapLabel.DOKill();
            _tapLabel.DOFade(1, 0.2f).Play();
            _isEnded = true;
        }

        private void OnSuccess()
        {
            OnComplete();
            _status.text = _localizer.Convert(_successText);
            _statusPlate.color = _successColor;
            _parameterBackground.color = _successBackColor;
        }

        private void OnFailed()
        {
            OnComplete();
            _status.text = _localizer.Convert(_failedText);
            _statusPlate.color = _failedColor;
            _parameterBackground.color = _failedBackColor;
        }
    }
}
