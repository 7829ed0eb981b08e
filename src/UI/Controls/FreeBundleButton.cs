/*
 * Drives the free bundle button, which shows the reward amounts, a cooldown timer while locked,
 * and the price once the bundle can be taken. The lock state comes from FreeBundleMonitor in Start
 * and on each FreeBundleAvailableEvent. Clicking asks the server for the bundle and shows the
 * reward popup in the callback. A HighlightFreePurchase event plays a highlight animation for six
 * seconds.
 */
using System.Collections;
using Data;
using Monitors;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public class FreeBundleButton : MonoBehaviour
    {
        [SerializeField] private Text _hardAmount = default;
        [SerializeField] private Text _softAmount = default;
        [SerializeField] private Text _timer = default;
        [SerializeField] private Text _price = default;
        [SerializeField] private Text _timerLabel = default;

        [SerializeField] private Animator m_animator;
        [SerializeField] private Image _animatorImage;

        [Inject] private ServerManager _serverManager = default;
        [Inject] private PopupManager _popupManager = default;
        [Inject] private PlayerData _player = default;
        [Inject] private Settings _settings = default;

        private Button _button;
        private IEnumerator _delayCoroutine;

        private void Awake()
        {
            _hardAmount.text = _settings.FreeBundleHardReward.ToString();
            _softAmount.text = _settings.FreeBundleSoftReward.ToString();
            _button = GetComponent<Button>();
            EventManager.Attach<Events.FreeBundleAvailableEvent>(OnFreeButtonAvailable);
            EventManager.Attach<HighlightFreePurchase>(FreePurchase);
        }

        private void FreePurchase(HighlightFreePurchase e)
        {
            _animatorImage.gameObject.SetActive(true);
            m_animator.Play("HighlightFreePurchase");
            StartCoroutine(StopAnimation());
        }

        private IEnumerator StopAnimation()
        {
            // After six seconds the animator is moved to its "Empty" state and the highlight image
            // is hidden again.
            yield return new WaitForSeconds(6);
            m_animator.Play("Empty");
            _animatorImage.gameObject.SetActive(false);
        }

        private void Start()
        {
            _button.onClick.AddListener(OnClick);
            SetLocked(FreeBundleMonitor.FreeBundleLocked);
        }

        private void OnDestroy()
        {
            EventManager.Detach<Events.FreeBundleAvailableEvent>(OnFreeButtonAvailable);
            EventManager.Detach<HighlightFreePurchase>(FreePurchase);
        }

        private void OnFreeButtonAvailable(Events.FreeBundleAvailableEvent e)
        {
            SetLocked(FreeBundleMonitor.FreeBundleLocked);
        }

        private void SetLocked(bool locked)
        {
            _timerLabel.gameObject.SetActive(locked);
            _timer.gameObject.SetActive(locked);
            _price.gameObject.SetActive(!locked);
            _button.interactable = !locked;

            // An unlocked button needs no countdown, and any countdown still running is left
            // alone.
            if (!locked)
                return;

            // Unity cannot start a coroutine on an inactive GameObject, so the timer is started
            // only while the button is active in the hierarchy.
            if (!gameObject.activeInHierarchy)
                return;

            // Stops any earlier countdown, so two coroutines never write to the timer text.
            if (_delayCoroutine != null)
                StopCoroutine(_delayCoroutine);

            // Time left until the cooldown ends: for example, 1000 + 86400 - 50000 gives 37400.
            var delay = _player.TimeOfLastGainedFreeBundle + _settings.FreeBundleCooldown - _player.ServerTime;
            _delayCoroutine = DelayCoroutine(delay);
            StartCoroutine(_delayCoroutine);
        }

        private IEnumerator DelayCoroutine(long delay)
        {
            // Counts down once per real-time second regardless of time scale; a delay of zero or
            // less shows nothing. Reaching zero does not unlock the button here, because only
            // SetLocked changes its state.
            for (var i = delay; i > 0; --i)
            {
                _timer.text = StringUtil.TimeToString(i);
                yield return new WaitForSecondsRealtime(1f);
            }
        }

        private void OnClick()
        {
            _popupManager.ShowLoadPopup();
            // The load popup stays up until the server callback runs, which then shows the reward
            // popup and broadcasts DailyFreePurchasesEvent.
            _serverManager.TakeFreeBundle(() =>
            {
                _popupManager.HideLoadPopup();
                _popupManager.ShowDailyRewardPopup(_settings.FreeBundleHardReward, _settings.FreeBundleSoftReward);
                EventManager.Send(new DailyFreePurchasesEvent());
            });
        }
    }

    /// <summary>
    /// Empty marker event; sending it through EventManager triggers the highlight animation on this
    /// button.
    /// </summary>
    public class HighlightFreePurchase : EventManager.IEvent
    {
    }
}
