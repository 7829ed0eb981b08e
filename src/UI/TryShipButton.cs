/*
 * Shows a try-ship button while the trial service has a ship available to try. When the trial is
 * in its offer window, it also shows a realtime countdown to the offer's end. Trial updates decide
 * whether the button is active. Enabling plays an intro animation and restarts the countdown. When
 * the countdown reaches zero, the button hides itself, marks the trial unavailable and asks the
 * service to refresh. Clicking opens the try-ship popup for the current trial.
 */
using System.Collections;
using Data.ShipTrial;
using Services;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI {
    [RequireComponent(typeof(Button))]
    public class TryShipButton : MonoBehaviour {
        [SerializeField] private Animator _animator = null;
        [SerializeField] private Text _timeLeft = null;
        [SerializeField] private GameObject _timerObject = null;
        
        [Inject] private readonly Services.ShipTrialService _shipTrialService = null;
        [Inject] private readonly PopupManager _popupManager = null;
        [Inject] private readonly Services.ITimeService _timeService = null;
        [Inject] private readonly ShipService _shipService = null;
        [Inject] private readonly Data.PlayerData _playerData = null;
        [Inject] private readonly Settings _settings = null;

        private Button _button;
        private ShipTrialData _shipTrialData = null;
        
        private Coroutine _coroutine = null;

        private void Awake() {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(ShowTrialPopup);
            _shipTrialService.ShipTrialsUpdated += OnShipTrialsUpdated;
        }

        private void OnEnable() {
            // This may deactivate the object, so the animation is played only if it is still
            // active afterwards.
            OnShipTrialsUpdated();
            
            if (gameObject.activeSelf) {
                _animator.Play("SellButtonIn");
            }

            RestartCountdown();
        }

        private void OnDestroy() {
            _shipTrialService.ShipTrialsUpdated -= OnShipTrialsUpdated;
        }

        private void OnShipTrialsUpdated() {
            _shipTrialData = _shipTrialService.GetAvailableToTry();

            // When the object is inactive, RestartCountdown does nothing. SetActive(true) then
            // fires OnEnable, which restarts it with the fresh data.
            if (_shipTrialData != null) {
                RestartCountdown();
                gameObject.SetActive(true);
            }
            else {
                gameObject.SetActive(false);
            }
        }

        private void RestartCountdown() {
            if (gameObject.activeInHierarchy) {
                // Stops any running countdown so two coroutines never write the label at once.
                if (_coroutine != null) {
                    StopCoroutine(_coroutine);
                }

                if (_shipTrialData.State == ShipTrialState.AvailableToTry) {
                    _coroutine = StartCoroutine(TimeLeftCoroutine(_shipTrialData.TryOfferEndTime));
                    _timerObject.SetActive(true);
                }
                else {
                    _timerObject.SetActive(false);
                }
            }
        }

        private IEnumerator TimeLeftCoroutine(float endTime) {
            // endTime is on the same clock as RealtimeSinceStartup. For example, an end time of
            // 1000 at 940.5 leaves 59.5 seconds.
            float remainingTime = endTime - _timeService.RealtimeSinceStartup;

            while (remainingTime > 0f) {
                _timeLeft.text = StringUtil.TimeToString(remainingTime);
                yield return new WaitForSecondsRealtime(1f);
                remainingTime = endTime - _timeService.RealtimeSinceStartup;
            }

            // Deactivating the object stops this coroutine, but the two calls after it still run
            // in this same step.
            gameObject.SetActive(false);
            _shipTrialData.SetUnavailable();
            _shipTrialService.UpdateData();
        }

        private void ShowTrialPopup() {
            if (_shipTrialData != null) {
                _popupManager.ShowTryShipPopup(_shipTrialData.Id);
            }
        }
    }
}
