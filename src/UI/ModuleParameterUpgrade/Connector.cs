/*
 * Draws one connector line as filled images, each paired with a fitter image that fills the
 * remainder from the opposite end, plus an optional cap whose color follows the enabled state.
 * Enabling or disabling drives the fill to 1 or 0 with a DOTween sequence, or instantly when
 * forced. The completion callback lets the base class raise ConnectorEnableChanged only after the
 * fill ends, which is the cue intersections react to. Colors come from the shared
 * ConnectorsVisualSettings; until those are set, the cap keeps its current color.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace UI.ModuleParameterUpgrade
{
    public class Connector : AbstractConnector
    {
        [SerializeField]
        private float _fillDuration = 1f;
        [SerializeField]
        private float _colorChangeDuration = 1f;
        
        [SerializeField]
        private bool _inverted;
        [SerializeField]
        private UnityEngine.UI.Image _cap;
        [SerializeField]
        private UnityEngine.UI.Image _background;
        [SerializeField]
        private UnityEngine.UI.Image _backgroundFitter;
        [SerializeField]
        private UnityEngine.UI.Image _foreground;
        [SerializeField]
        private UnityEngine.UI.Image _foregroundFitter;

        private Sequence _sequence;

        /// <summary>
        /// The main images and their fitters get opposite fill origins. When inverted, the main
        /// fill grows from the other end and the fitter still covers the rest.
        /// </summary>
        public bool Inverted
        {
            set
            {
                _background.fillOrigin = value ? 1 : 0;
                _backgroundFitter.fillOrigin = value ? 0 : 1;
                _foreground.fillOrigin = value ? 1 : 0;
                _foregroundFitter.fillOrigin = value ? 0 : 1;
            }
        }

        private void Awake()
        {
            Inverted = _inverted;
        }

        public override void SetConnectorsVisualSettingsInternal(ConnectorsVisualSettings visualSettings)
        {
            _background.color = visualSettings.EnabledColor(_background.color);
            _backgroundFitter.color = visualSettings.DisabledColor(_backgroundFitter.color);
            _foreground.color = visualSettings.EnabledColor(_foreground.color);
            _foregroundFitter.color = visualSettings.DisabledColor(_foregroundFitter.color);
        }
        
        /// <summary>
        /// The main images get amount and the fitters get 1 minus amount. Example: 0.3 fills 30%
        /// with the enabled-colored images and the remaining 70%, from the other end, with the
        /// disabled-colored fitters.
        /// </summary>
        public void SetFillAmount(float amount, TweenCallback onComplete = null, bool forced = false)
        {
            _sequence?.SafeKill();
            if (forced)
            {
                _background.fillAmount = amount;
                _backgroundFitter.fillAmount = 1f - amount;
                _foreground.fillAmount = amount;
                _foregroundFitter.fillAmount = 1f - amount;
                onComplete?.Invoke();
            }
            else
            {
                _sequence = DOTween.Sequence();
                _sequence.Insert(0f, _background.DOFillAmount(amount, _fillDuration));
                _sequence.Insert(0f, _backgroundFitter.DOFillAmount(1f - amount, _fillDuration));
                _sequence.Insert(0f, _foreground.DOFillAmount(amount, _fillDuration));
                _sequence.Insert(0f, _foregroundFitter.DOFillAmount(1f - amount, _fillDuration));
                _sequence.onComplete = onComplete;
                _sequence.Play();
            }
        }

        /// <summary>
        /// Order of cap changes: a forced call sets the cap at once. Disabling starts fading the
        /// cap before the fill drains. Enabling leaves the cap as it is until the fill reaches 1,
        /// when the completion callback fades it in.
        /// </summary>
        protected override void SetEnabledInternal(bool enable, Action onComplete = null, bool forced = false)
        {
            Enabled = enable;
            if (forced)
            {
                CapColorChange(true);
            }
            else if (!Enabled)
            {
                CapColorChange(false);
            }

            SetFillAmount(Enabled ? 1f : 0f,
                () =>
                {
                    CapColorChange(forced);
                    onComplete?.Invoke();
                },
                forced);
        }

        protected override void SetConnectorVisibleInternal(bool visible)
        {
            Visible = visible;
            gameObject.SetActive(Visible);
        }

        private void CapColorChange(bool forced)
        {
            // Connectors without a cap skip color changes.
            if (_cap == null)
                return;

            _cap.DOKill();
            if (forced)
            {
                // With no visual settings yet, both branches fall back to the cap's current color,
                // which leaves it unchanged.
                _cap.color = !Enabled ? VisualSettings?.DisabledColor(_cap.color) ?? _cap.color : VisualSettings?.EnabledColor(_cap.color) ?? _cap.color;
            }
            else
            {
                var targetColor = !Enabled ? VisualSettings?.DisabledColor(_cap.color) ?? _cap.color : VisualSettings?.EnabledColor(_cap.color) ?? _cap.color;
                _cap.DOColor(targetColor, _colorChangeDuration).Play();
            }
        }
    }
}
