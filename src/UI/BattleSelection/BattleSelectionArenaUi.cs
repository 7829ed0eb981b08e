/*
 * Shows the arena option in battle selection. Its button sends the shipyard into battle only while
 * the view is active. OnEnterSelection shows a pulsing warning when the player's level is too far
 * above the current ship's required level, and it reruns on each player level change while the
 * object is enabled.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.BattleSelection
{
    public class BattleSelectionArenaUi : ModeSelectionView
    {
        [SerializeField] private Button _button;
        [SerializeField] private GameObject _warningContainer = default;
        [SerializeField] private RectTransform _warningIcon = default;
        [SerializeField] private Text _warningMessage = default;

        [Inject] private readonly Settings _settings = null;
        [Inject] private readonly Data.PlayerData _player = null;
        [Inject] private readonly Utils.Localization.Localizer _localizer = null;
        [Inject] private readonly ShipyardUI _shipyardUi = null;

        private void Awake()
        {
            _button.onClick.AddListener(OnClick);
        }

        private void OnEnable()
        {
            _player.PlayerLevelChanged += OnEnterSelection;
        }

        private void OnDisable()
        {
            _player.PlayerLevelChanged -= OnEnterSelection;
        }

        private void OnClick()
        {
            if (IsActive)
            {
                _shipyardUi.GoToBattle();
            }
        }

        public override void OnEnterSelection()
        {
            var currentShip = _shipyardUi.GetCurrentShip();
            if (currentShip == null)
            {
                return;
            }

            // Example: level 10, required level 4 and allowed difference 5 give 6 > 5, so the
            // warning shows; a difference of exactly 5 does not.
            var ratingLoss = _player.PlayerLevel - currentShip.Blueprint.requiredLevel > _settings.RatingLossMaxLevelDiff;
            _warningContainer.SetActive(ratingLoss);
            
            // Killing the old tween first keeps repeated calls from stacking loops, and the scale
            // is reset because a killed tween may stop midway.
            _warningIcon.DOKill();

            if (!ratingLoss)
            {
                return;
            }

            _warningIcon.localScale = Vector3.one;
            // Pulses between scale 1 and 0.6, half a second each way, until the tween is killed.
            _warningIcon
                .DOScale(0.6f, 0.5f)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo)
                .Play();

            _warningMessage.text = _localizer.Convert("%CB_LEVEL_DIFF%", _settings.RatingLossMaxLevelDiff);
        }
    }
}
