/*
 * A scene singleton countdown that drains a fill image and invokes a callback once when time runs
 * out. Run starts the countdown. ResetTimer stops it and reloads the time without calling the
 * callback. Counting pauses while a rewarded video ad is showing.
 */
using Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Reroll
{
    public class RerollTimer : NonPersistentSingleton<RerollTimer>
    {
        [SerializeField] private Image _timerProgressImage;

        [Inject] private AdvertisingManager _advertisingManager;
    
        private float _countDownTime;
        private float _timeLeft;
        private bool _countingDown = false;
    
        private System.Action _onComplete;

        protected override void Awake()
        {
            base.Awake();

            _timerProgressImage.fillAmount = 1;
        }

        private void Update()
        {
            if (!_countingDown || _advertisingManager.IsRewardedVideoShowing) 
                return;
        
            _timeLeft -= Time.deltaTime;
            // The fill is the time left divided by the total time. For example, 2.5 s left of 10 s
            // gives 0.25.
            _timerProgressImage.fillAmount = _timeLeft / _countDownTime;

            if (_timeLeft <= 0)
            {
                // Counting is switched off before the callback runs, so the callback fires only
                // once per Run.
                _countingDown = false;
                _onComplete?.Invoke();
            }
        }

        public void Run(float time, System.Action onComplete)
        {
            _countDownTime = time;
            _timeLeft = time;
        
            _countingDown = true;
        
            _onComplete = onComplete;
        }
        
        public void ResetTimer(float time)
        {
            // The image fill is not restored here; it only changes on the next Update after Run.
            _countingDown = false;
        
            _countDownTime = time;
            _timeLeft = time;
        }
    }
}
