/*
 * Shows one currency amount as text, optionally counting from the previous amount to the new one.
 * The text turns a warning color while the player's balance of the tracked currency is below the
 * shown amount. The currency to track is picked in the inspector. Awake subscribes to the matching
 * PlayerData change event so the color updates when the balance changes, and OnDestroy removes the
 * same subscription. Unless _showIfEmpty is set, the panel deactivates its GameObject for a zero
 * amount.
 */
using System;
using DG.Tweening;
using Utils.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.ModuleParameterUpgrade
{
    public class CostPanel : MonoBehaviour
    {
        [SerializeField]
        private float _changeDuration = 1f;
        [SerializeField]
        private Text _cost;

        public struct Configuration
        {
            public long Currency;
            public bool Animate;

            /// <summary>
            /// Animate defaults to false, so a configuration built with this constructor snaps
            /// straight to the new value.
            /// </summary>
            public Configuration(long currency)
            {
                Currency = currency;
                Animate = false;
            }
        }

        [Serializable]
        private enum TrackCurrency
        {
            /// <summary>
            /// None leaves the text in its normal color whatever the balance.
            /// </summary>
            None,
            Soft,
            Hard,
            Chips,
            GoldChips
        }

        [SerializeField]
        private TrackCurrency _trackCurrencyState;
        [SerializeField]
        private Color _notEnoughCurrency;

        [SerializeField]
        private bool _showIfEmpty;

        /// <summary>
        /// _oldValue holds the target of the last SetCost call. _currentValue holds what is on
        /// screen, which lags behind it during a tween.
        /// </summary>
        private float _oldValue;
        private float _currentValue;

        [Inject]
        private Data.PlayerData _playerData;

        private Tween _tween;

        private Color _normalColor;

        private void Awake()
        {
            // Captured before any recolor, so RefreshColor can return to the inspector color.
            _normalColor = _cost.color;
            switch (_trackCurrencyState)
            {
                case TrackCurrency.Hard:
                    _playerData.HardCurrencyChanged += OnCurrencyChanged;
                    break;
                case TrackCurrency.Chips:
                    _playerData.ChipsChanged += OnCurrencyChanged;
                    break;
                case TrackCurrency.Soft:
                    _playerData.SoftCurrencyChanged += OnCurrencyChanged;
                    break;
                case TrackCurrency.GoldChips:
                    _playerData.GoldChipsChanged += OnCurrencyChanged;
                    break;
                default:
                    break;
            }
        }

        private void OnDestroy()
        {
            switch (_trackCurrencyState)
            {
                case TrackCurrency.Hard:
                    _playerData.HardCurrencyChanged -= OnCurrencyChanged;
                    break;
                case TrackCurrency.Chips:
                    _playerData.ChipsChanged -= OnCurrencyChanged;
                    break;
                case TrackCurrency.Soft:
                    _playerData.SoftCurrencyChanged -= OnCurrencyChanged;
                    break;
                case TrackCurrency.GoldChips:
                    _playerData.GoldChipsChanged -= OnCurrencyChanged;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The new balance is not read here; IsNotEnoughResource fetches it from PlayerData.
        /// </summary>
        private void OnCurrencyChanged(int newValue)
        {
            RefreshColor();
        }

        public void SetCost(Configuration configuration)
        {
            if (!_showIfEmpty)
            {
                // Currency is a whole number, so this hides the panel only for 0.
                gameObject.SetActive(Math.Abs(configuration.Currency) > 0.05);
                if (!gameObject.activeSelf)
                    return;
            }
                
            _tween.SafeKill();

            // Skips the update when the value has not changed, so a repeat call does not restart
            // the tween; the stored value is redrawn in case a tween was stopped part way.
            if (Math.Abs(_oldValue - configuration.Currency) < 0.05)
            {
                _currentValue = _oldValue;
                _cost.text = $"{_currentValue}";
                RefreshColor();
                return;
            }

            if (!configuration.Animate)
            {
                _oldValue = configuration.Currency;
                _currentValue = configuration.Currency;
                _cost.text = $"{_currentValue}";
                RefreshColor();
                return;
            }

            // Each step rounds to a whole number. Example: 100 to 250 over 1 second shows 175
            // halfway. This step also deactivates the panel whenever the value is near 0, whether
            // or not _showIfEmpty is set.
            _tween = DOVirtual.Float(_oldValue, configuration.Currency, _changeDuration, value =>
            {
                gameObject.SetActive(Math.Abs(value) > 0.05);
                if (!gameObject.activeSelf)
                    return;

                _currentValue = Mathf.RoundToInt(value);
                _cost.text = $"{_currentValue}";
                RefreshColor();
            }).Play();
            
            // Stored at once rather than when the tween ends, so a call made mid-tween starts its
            // count from this target rather than from the value on screen.
            _oldValue = configuration.Currency;
        }

        private void RefreshColor()
        {
            _cost.color = IsNotEnoughResource ? _notEnoughCurrency : _normalColor;
        }

        private bool IsNotEnoughResource
        {
            get
            {
                switch (_trackCurrencyState)
                {
                    case TrackCurrency.Hard:
                        // Example: a cost of 100 with a balance of 90 shows the warning color; a
                        // balance of 100 does not.
                        return _playerData.HardCurrency < _currentValue;
                    case TrackCurrency.Chips:
                        return _playerData.Chips < _currentValue;
                    case TrackCurrency.Soft:
                        return _playerData.SoftCurrency < _currentValue;
                    case TrackCurrency.GoldChips:
                        return _playerData.GoldChips < _currentValue;
                    default:
                        return false;
                }
            }
        }
    }
}
