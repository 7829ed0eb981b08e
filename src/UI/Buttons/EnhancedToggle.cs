/*
 * A toggle that shrinks while pressed and pops back on release through DOTween, optionally plays
 * click sounds, and raises Pressed and Released. Pointer down, or entering with the press still
 * held, starts the press visual; pointer up, or leaving while the press is held, ends it.
 * _isPressed keeps press and release strictly alternating, so repeated down or enter calls do not
 * restart the shrink. The visuals and both events are skipped when the toggle is not interactable
 * or animation is off.
 */
using System;
using Audio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UI.Controls.Base;

namespace UI.Buttons
{
    public class EnhancedToggle : BaseToggle
    {
        [SerializeField] private bool _useAnimation = true;
        [SerializeField] private bool _useSound;
        [SerializeField] private RectTransform _transform;

        /// <summary>
        /// Empty default handlers let the events be invoked without null checks.
        /// </summary>
        public event Action<PointerEventData.InputButton> Pressed = _ => { };
        public event Action<PointerEventData.InputButton> Released = _ => { };

        private Vector3 _originalScale;
        private Tween _tween;
        private bool _isPressed;

        protected override void Awake()
        {
            base.Awake();

            if (_transform == null)
            {
                _transform = GetComponent<RectTransform>();
            }

            // Centering the pivot makes the scale tweens shrink and grow around the middle of the
            // control.
            _transform.SetPivot(Vector2.one / 2f, true);
            // Every tween scales relative to this captured value rather than the current scale, so
            // an interrupted tween cannot drift the size.
            _originalScale = _transform.localScale;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            VisualPress(eventData.button);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);

            VisualRelease(eventData.button);
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // The sound follows interactable at click time: a valid click plays the normal sound,
            // and a disabled toggle plays the invalid one.
            if (_useSound)
            {
                if (interactable)
                {
                    BehaviourSingleton<AudioManager>.Instance.PlayButton();
                }
                else
                {
                    BehaviourSingleton<AudioManager>.Instance.PlayButtonInvalid();
                }
            }

            base.OnPointerClick(eventData);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            // pointerPress equals this object only when the press started on this toggle. Dragging
            // off releases the visual, and dragging back on presses it again.
            if (eventData.pointerPress == gameObject)
            {
                VisualPress(eventData.button);
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            if (eventData.pointerPress == gameObject)
            {
                VisualRelease(eventData.button);
            }
        }

        private void VisualPress(PointerEventData.InputButton button)
        {
            if (!interactable || !_useAnimation || _isPressed)
            {
                return;
            }

            _isPressed = true;
            Pressed(button);

            // The previous tween is killed first so the shrink and the pop-back never tween the
            // scale at once. Press goes to 90% in 0.125 s.
            _tween.SafeKill();
            _tween = _transform
                     .DOScale(_originalScale * 0.9f, 0.125f)
                     .Play()
                ;
        }

        private void VisualRelease(PointerEventData.InputButton button, bool silent = false)
        {
            if (!interactable || !_useAnimation || !_isPressed)
            {
                return;
            }

            _isPressed = false;
            if (!silent)
            {
                Released(button);
            }

            // Release overshoots to 105% over 0.09 s, then returns to the original scale in 0.05
            // s.
            _tween.SafeKill();
            _tween = DOTween.Sequence()
                            .SetTarget(_transform)
                            .Append(_transform
                                        .DOScale(_originalScale * 1.05f, 0.09f)
                            )
                            .Append(_transform
                                        .DOScale(_originalScale, 0.05f)
                            )
                            .Play()
                ;
        }
    }
}
