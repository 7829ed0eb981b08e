/*
 * Adds a press-and-bounce scale animation and optional click sounds to a button. A pointer down
 * shrinks the button, and a pointer up plays a bounce-then-restore sequence. The pointer enter and
 * exit handlers repeat the press or release, but only when this object is the one originally
 * pressed, so dragging off and back behaves the same way. _isPressed makes press and release
 * strictly alternate. The Pressed and Released events fire only when the visual state actually
 * changes.
 */
using Data;
using Audio;
using DG.Tweening;
using System;
using UI.Controls.Base;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Buttons {
    public class EnhancedButton : BaseButton {
        /// <summary>
        /// Both events start with an empty handler, so Invoke can be called without a null check.
        /// </summary>
        public event Action<PointerEventData.InputButton> Pressed = a => { };
        public event Action<PointerEventData.InputButton> Released = a => { };

        [SerializeField]
        private bool _useAnimation = true;

        [SerializeField]
        private bool _useSound;

        [SerializeField]
        private RectTransform _transform;

        private Vector3 _originalScale;
        private Tween _tween;
        private ButtonVisualSettings _settings;
        private bool _isPressed;

        public bool UseSound {
            get { return _useSound; }
            set { _useSound = value; }
        }
        public bool UseAnimation {
            get { return _useAnimation; }
            set { _useAnimation = value; }
        }

        /// <summary>
        /// Falls back to a freshly constructed ButtonVisualSettings when no Settings instance
        /// exists.
        /// </summary>
        private ButtonVisualSettings GetSettings() {
            var settings = Settings.Instance;

            if (settings == null) {
                return new ButtonVisualSettings();
            }

            return settings.VisualSettings.Button;
        }

        protected override void Awake() {
            base.Awake();

            _settings = GetSettings();

            if (_transform == null) {
                _transform = GetComponent<RectTransform>();
            }

            // The pivot is set to the centre so that scaling shrinks and grows around the middle
            // instead of a corner. The original scale is captured after this, and every animation
            // scales relative to it.
            _transform.SetPivot(Vector2.one / 2f);
            _originalScale = _transform.localScale;
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            // Stops any running tween so it does not keep animating a destroyed transform.
            _tween.SafeKill();
        }

        public override void OnPointerDown(PointerEventData eventData) {
            base.OnPointerDown(eventData);

            VisualPress(eventData.button);
        }

        public override void OnPointerUp(PointerEventData eventData) {
            base.OnPointerUp(eventData);

            VisualRelease(eventData.button);
        }

        /// <summary>
        /// The sound plays before the base click handling. A non-interactable button still plays
        /// the invalid sound when sound is enabled.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData) {
            if (_useSound) {
                if (interactable) {
                    AudioManager.Instance.PlayButton();
                }
                else {
                    AudioManager.Instance.PlayButtonInvalid();
                }
            }

            base.OnPointerClick(eventData);
        }

        public override void OnPointerEnter(PointerEventData eventData) {
            base.OnPointerEnter(eventData);

            // pointerPress equal to this object means the press began here and the pointer is
            // coming back. Only then is the pressed look restored.
            if (eventData.pointerPress == gameObject) {
                VisualPress(eventData.button);
            }
        }

        public override void OnPointerExit(PointerEventData eventData) {
            base.OnPointerExit(eventData);

            if (eventData.pointerPress == gameObject) {
                VisualRelease(eventData.button);
            }
        }

        private void VisualPress(PointerEventData.InputButton button) {
            // Nothing happens when the button is not interactable, animation is off, or it is
            // already pressed. This also means Pressed never fires twice in a row.
            if (!interactable || !_useAnimation || _isPressed) {
                return;
            }

            _isPressed = true;

            Pressed.Invoke(button);

            // The running tween is killed before a new one starts, so a press during the release
            // bounce takes over at once.
            _tween.SafeKill();

            if (_transform != null) {
                // Example: with original scale 1 and MinAnimScale 0.9, the button tweens to 0.9
                // over PressAnimDuration.
                _tween = _transform
                    .DOScale(_originalScale * _settings.MinAnimScale, _settings.PressAnimDuration)
                    .Play();
            }
        }

        private void VisualRelease(PointerEventData.InputButton button, bool silent = false) {
            // The release is skipped unless a press was recorded, which keeps release paired with
            // press.
            if (!interactable || !_useAnimation || !_isPressed) {
                return;
            }

            _isPressed = false;

            if (!silent) {
                Released.Invoke(button);
            }

            _tween.SafeKill();

            if (_transform != null) {
                // Example: with MaxAnimScale 1.1, the button grows to 1.1 over BounceAnimDuration
                // and then returns to the original scale over RestoreAnimDuration. SetTarget ties
                // the sequence to the transform.
                _tween = DOTween.Sequence()
                    .SetTarget(_transform)
                    .Append(_transform.DOScale(_originalScale * _settings.MaxAnimScale, _settings.BounceAnimDuration))
                    .Append(_transform.DOScale(_originalScale, _settings.RestoreAnimDuration))
                    .Play();
            }
        }
    }
}
