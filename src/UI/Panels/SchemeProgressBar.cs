/*
 * Shows a ship's scheme research progress as a slider and a "current/max" counter, animated with
 * DOTween. SetModel reads the ship's blueprint, sets the icon, and gets the research state from
 * the injected SchemeService. RefreshValue is virtual so subclasses can change how the state is
 * displayed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Panels
{
    public class SchemeProgressBar : MonoBehaviour
    {
        protected const float TweenDuration = 1f;

        [SerializeField]
        private Slider _slider;
        [SerializeField]
        private Icons.ShipSchemeIcon _schemeIcon;
        [SerializeField]
        private Text _counter;
        
        [Inject]
        private readonly SchemeService _schemeService;

        /// <summary>
        /// Shared with subclasses so they can stop and replace the same running animation.
        /// </summary>
        protected Tween Tween;
        protected Data.SchemeResearchState State;
        protected Data.SchemeResearchState PrevState;
        private Data.Blueprint _blueprint;

        internal void SetModel(Ship ship)
        {
            _blueprint = ship.Blueprint;
            RefreshIcon();
            SetState(_schemeService.GetShipResearchState(_blueprint));
        }

        /// <summary>
        /// Both snapshots are set to the same state before RefreshValue tweens between them.
        /// </summary>
        private void SetState(Data.SchemeResearchState newState)
        {
            State = newState;
            PrevState = newState;
            RefreshValue();
        }

        private void RefreshIcon()
        {
            _schemeIcon.SetSprite(_blueprint.Icon);
        }
        
        protected virtual void RefreshValue()
        {
            Tween.SafeKill();

            // maxValue is set before the tween writes the value, because a Unity Slider clamps its
            // value to its current range.
            var max = State.RequiredSchemes;
            _slider.maxValue = max;

            Tween = DOVirtual
                .Float(PrevState.CurrentSchemes, State.CurrentSchemes, TweenDuration, value =>
                {
                    // The text truncates the tweened value; for example, 2.7 with max 5 shows
                    // "2/5".
                    _counter.text = $"{(int) value}/{max}";
                    _slider.value = value;
                })
                .SetEase(Ease.InOutSine)
                .Play();
        }
    }
}
