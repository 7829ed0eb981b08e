/*
 * Adds a long press to the enhanced button. Holding for 0.5 s without moving the pointer too far
 * invokes OnLongClickAction and swallows the click that follows. A DOTween delayed call acts as
 * the timer, and pointer up, exit and click all kill it.
 */
using DG.Tweening;
using UI.Buttons;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace UI.Buttons
{
    public class LongClickButton : EnhancedButton
    {
        public Button.ButtonClickedEvent OnLongClickAction { get; set; } = new Button.ButtonClickedEvent();
        public bool LongClickEnabled { get; set; } = true;

        [Inject] private IO.IInput _input;

        private const float ClickDuration = 0.5f;
        /// <summary>
        /// Squared distance in the units of _input.mousePosition, a radius of about 47.4.
        /// </summary>
        private const float MaxMouseMovingSqrRange = 2250f;

        private Vector2 _downPos;
        private bool _longClickInvoked;
        private Tween _timer;
        private float _progress;

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            _longClickInvoked = false;
            _downPos = _input.mousePosition;

            // DOVirtual.DelayedCall with ignoreTimeScale true, so the hold time is unaffected by
            // the game's time scale.
            _timer = DOVirtual.DelayedCall(ClickDuration, DoLongClick, true)
                              .Play()
                ;
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            DisableEffect();
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            // Clearing the flag on exit keeps a later click on this button from being swallowed.
            _longClickInvoked = false;
            DisableEffect();
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // Consumes exactly one click after a long press and resets the flag.
            if (_longClickInvoked)
            {
                _longClickInvoked = false;
                return;
            }

            base.OnPointerClick(eventData);
            DisableEffect();
        }

        private void DoLongClick()
        {
            // Moving 50 units gives 2500 > 2250 and cancels the long press, while 40 units gives
            // 1600 and passes.
            if ((_input.mousePosition - _downPos).sqrMagnitude > MaxMouseMovingSqrRange)
            {
                DisableEffect();
                return;
            }

            // Set even when locked or disabled, so the release click is swallowed either way.
            _longClickInvoked = true;

            if (!IsLocked && LongClickEnabled)
            {
                OnLongClickAction.Invoke();
            }

            DisableEffect();
        }

        private void DisableEffect()
        {
            _timer.Kill();
        }
    }
}
