/*
 * Opens the black market scene from a button that works only once the player's level reaches the
 * unlock level in settings. The label text is localized in Awake with that level as its argument.
 * The available/unavailable graphics and the button's interactable state are set in Awake and
 * again on each player level change. A single successful press closes the doors and starts the
 * scene change, and _isPressed ignores any later press on this instance.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;
using Data;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public class BlackMarketButton : MonoBehaviour
    {
        [SerializeField] private Text _unavailableLabel = default;
        [SerializeField] private GameObject _availableGraphic = default;
        [SerializeField] private GameObject _unavailableGraphic = default;

        [Inject] private readonly PlayerData _playerData = default;
        [Inject] private readonly Localizer _localizer = default;
        [Inject] private readonly Settings _settings = default;

        private bool _isPressed;

        /// <summary>
        /// Available once PlayerLevel is at least BlackMarketUnlockLevel; for example, with an
        /// unlock level of 5 a level 5 player has access.
        /// </summary>
        private bool IsAvailable => _settings.BlackMarketUnlockLevel <= _playerData.PlayerLevel;

        [UsedImplicitly]
        public void GoToBlackMarket()
        {
            if (!IsAvailable || _isPressed)
                return;

            TrackerManager.Instance.SendEvent(TrackEventName.TE_BlackMarketOpenButton);
            Doors.Instance.CloseAndChangeScene(SceneName.BlackMarket);
            // _isPressed is never reset, so a second tap while the scene change runs cannot send a
            // second event or start the transition twice.
            _isPressed = true;
        }

        private void Awake()
        {
            _unavailableLabel.text =
                _localizer.Convert("%BLACK_MARKET_UNLOCK%", _settings.BlackMarketUnlockLevel);

            UpdateGraphic();
            UpdateButton();
        }

        private void Start()
        {
            // Subscribed in Start and removed in OnDestroy; Awake already set the initial state.
            _playerData.PlayerLevelChanged += OnPlayerLevelChanged;
        }

        private void OnDestroy()
        {
            _playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
        }

        private void UpdateGraphic()
        {
            _availableGraphic.SetActive(IsAvailable);
            _unavailableGraphic.SetActive(!IsAvailable);
        }

        private void UpdateButton()
        {
            GetComponent<Button>().interactable = IsAvailable;
        }

        private void OnPlayerLevelChanged()
        {
            UpdateGraphic();
            UpdateButton();
        }
    }
}
