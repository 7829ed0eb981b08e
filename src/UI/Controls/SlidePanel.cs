/*
 * Slides a target transform between a hidden and a shown anchor position with DOTween, toggled by
 * a button. It tracks four states, including the two moves in progress. Show and Hide kill any
 * running tween, swap the two checkmark objects, then either jump instantly or start a tween whose
 * completion sets the final state. Start applies the inspector's start state, and Lock hides the
 * toggle and ignores its clicks.
 */
using DG.Tweening;
using UI.Controls.Base;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Controls
{
    public class SlidePanel : MonoBehaviour
    {
        public enum State
        {
            Hidden,
            Shown,
            OnHide,
            OnShow,
        }

        [SerializeField] 
        private State _stateOnStart = State.Hidden;
        
        [SerializeField] 
        private Transform _onHidePosition;
        
        [SerializeField] 
        private Transform _onShowPosition;
        
        [SerializeField] 
        private Transform _target;

        [SerializeField]
        private Button _toggle;

        [SerializeField] 
        private float _tweenDuration = 1.0f;

        [SerializeField]
        private GameObject _shownCheckmark;
        
        [SerializeField]
        private GameObject _hiddenCheckmark;

        /// <summary>
        /// The move in progress, if any; it is killed before each new Show or Hide so two tweens
        /// never drive the target at once.
        /// </summary>
        private Tween _currentTween;
        
        /// <summary>
        /// Decides what a toggle click does; only Show, Hide and the tween completions write it.
        /// </summary>
        private State _state;
        private bool _locked;

        private void Awake()
        {
            _toggle.onClick.AddListener(Slide);
        }

        private void Start()
        {
            switch (_stateOnStart)
            {
                case State.Hidden:
                    Hide(true);
                    break;
                case State.Shown:
                    Show(true);
                    break;
                // Starting in a moving state first snaps to the opposite end, so the tween runs
                // the full distance.
                case State.OnHide:
                    Show(true);
                    Hide();
                    break;
                case State.OnShow:
                    Hide(true);
                    Show();
                    break;
            }
        }

        private void OnDestroy()
        {
            _toggle.onClick.RemoveListener(Slide);
        }

        private void Slide()
        {
            if (_locked)
                return;
            
            switch (_state)
            {
                case State.Hidden:
                    Show();
                    break;
                // A click during an animation finishes it instantly toward its current target
                // instead of reversing it.
                case State.OnHide:
                    Hide(true);
                    break;
                case State.OnShow:
                    Show(true);
                    break;
                case State.Shown:
                    Hide();
                    break;
            }
        }

        /// <summary>
        /// Lock only affects the toggle; Show and Hide still work when they are called directly.
        /// </summary>
        public void Lock()
        {
            _locked = true;
            _toggle.gameObject.SetActive(false);
        }

        public void Unlock()
        {
            _locked = false;
            _toggle.gameObject.SetActive(true);
        }
        
        public void Show(bool instant = false)
        {
            _currentTween.SafeKill();
            
            _shownCheckmark.SetActive(true);
            _hiddenCheckmark.SetActive(false);

            if (instant)
            {
                _target.localPosition = _onShowPosition.localPosition;
                _state = State.Shown;
            }
            else
            {
                _currentTween = _target.DOLocalMove(_onShowPosition.localPosition, _tweenDuration);
                // The state becomes Shown only when the tween completes. Until then it stays
                // OnShow, which Slide treats as a request to finish instantly.
                _currentTween.onComplete = () => { _state = State.Shown; };
                _state = State.OnShow;
                _currentTween.Play();
            }
        }
        
        public void Hide(bool instant = false)
        {
            _currentTween.SafeKill();
            
            _shownCheckmark.SetActive(false);
            _hiddenCheckmark.SetActive(true);
            
            if (instant)
            {
                _target.localPosition = _onHidePosition.localPosition;
                _state = State.Hidden;
            }
            else
            {
                _currentTween = _target.DOLocalMove(_onHidePosition.localPosition, _tweenDuration);
                _currentTween.onComplete = () => { _state = State.Hidden; };
                _state = State.OnHide;
                _currentTween.Play();
            }
        }
    }
}
