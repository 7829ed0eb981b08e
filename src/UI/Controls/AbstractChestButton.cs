/*
 * Shows a button for the first unexpired chest from an injected chest service, switches it between
 * a countdown and a ready state, and opens the chest on click. Awake subscribes to the service's
 * availability and chest-opened events, and both lead to OnChestsDataChanged. That method picks
 * the chest again, along with its settings and readiness, and resets visibility, the animator
 * flag, interactability, the timer plate and the notification icon. Update then counts down from
 * the chosen chest's data each frame. OpenChest allows one open request at a time until its
 * callback runs.
 */
using System.Linq;
using Data;
using Data.SpecialOffer;
using Services;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public class AbstractChestButton<T> : MonoBehaviour where T : AbstractChestsService
    {
        [SerializeField] private GameObject _notificationIcon;
        [SerializeField] private Animator _animator;
        [SerializeField] private Text _timeLeft;
        [SerializeField] private GameObject _timePlate;
        [Inject] private PopupManager _popupManager;
        [Inject] private Settings _settings;
        [Inject] private T _abstractChestsService;

        private Button _button;
        private bool _chestOnOpeningTransaction;

        /// <summary>
        /// The chest and its settings are kept between refreshes; if a later refresh finds no
        /// unexpired chest with settings, both keep their earlier values.
        /// </summary>
        protected ChestData _chestData;
        private ChestSettings _chestSettings;
        

        private void Awake()
        {
            _button = GetComponent<Button>();
            _abstractChestsService.ChestsAvailable += OnChestsAvailable;
            _abstractChestsService.ChestOpened += OnChestOpened;
            // Runs once at startup so the button reflects current data before any service event
            // fires.
            OnChestsDataChanged();
            _button.onClick.AddListener(OpenChest);
        }

        private void OnChestOpened(string s)
        {
            OnChestsDataChanged();
        }

        private void OnChestsAvailable(System.Collections.Generic.List<string> list)
        {
            OnChestsDataChanged();
        }
        
        private void OnEnable()
        {
            // On each enable, the idle animation flag follows whether the service reports at least
            // one available chest, and the loop state is restarted.
            var hasAvailableChests = _abstractChestsService.GetAvailableChests().Count > 0;
            _animator.SetBool("IdleAnimationEnabled", hasAvailableChests);
            _animator.Play("SellButtonLoop");
        }
        
        private void Update()
        {
            // Remaining time is last opened time plus restoration period minus server time: 1000 +
            // 3600 - 2000 leaves 2600. Once it goes negative, the label keeps its last text.
            var leftTime = _chestData.LastOpenedTime + _chestSettings.Restoration - PlayerData.Instance.ServerTime;
            if (leftTime < 0L)
                return;
            
            _timeLeft.text = StringUtil.TimeToString(leftTime);
        }

        private void OnDestroy()
        {
            _abstractChestsService.ChestsAvailable -= OnChestsAvailable;
            _abstractChestsService.ChestOpened -= OnChestOpened;
        }

        private void OnChestsDataChanged()
        {
            _chestOnOpeningTransaction = false;
            var chestData = _abstractChestsService.GetNotExpiredChests().FirstOrDefault();
            var chestReady = false;
            if (chestData != null)
            {
                var specialOfferChestSettings = _abstractChestsService.GetChestSettings(chestData);
                if (specialOfferChestSettings != null)
                {
                    _chestSettings = specialOfferChestSettings;
                    _chestData = chestData;
                    if (_chestData != null)
                        chestReady = _abstractChestsService.IsChestRestored(_chestData, specialOfferChestSettings);
                }
            }

            // The button is visible only when a chest is held and the service does not report that
            // chest as expired.
            gameObject.SetActive(_chestData != null && _abstractChestsService.IsChestExpired(_chestData, null) == false);

            if (gameObject.activeSelf)
            {
                _animator.SetBool("IdleAnimationEnabled", chestReady);
                _animator.Play("SellButtonLoop");
            }

            // A ready chest enables the button and the notification icon and hides the timer
            // plate; a chest that is not ready does the reverse.
            _button.interactable = chestReady;
            _timePlate.SetActive(!chestReady);
            _notificationIcon.SetActive(chestReady);
        }

        private void OpenChest()
        {
            // Blocks repeated clicks while an open request is pending; the flag clears in the
            // callback or on the next data refresh.
            if (_chestOnOpeningTransaction)
                return;
            _chestOnOpeningTransaction = true;
            _abstractChestsService.OpenAvailableChestFromBundle(_chestData.BundleId, () =>
            {
                _popupManager.ShowChest2OpenedPopup(_chestData);
                _chestOnOpeningTransaction = false;
            });
        }
    }
}
