/*
 * Runs the scrolling credits. Start caches the scroll view's movement type and inertia, loads the
 * credits text from Resources, and tweens the vertical normalized position from the start value to
 * the end value at constant speed, closing the popup when it finishes. StopScrolling kills the
 * tween and restores the cached settings so the player can scroll by hand.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class Credits : Popup
    {
        /// <summary>
        /// SetSpeedBased turns this into normalized units per second rather than a duration: the
        /// default 0.1 covers the 1.65 to -0.6 range (2.25) in 22.5 s.
        /// </summary>
        [SerializeField] private float _scrollSpeed = 0.1f;
        /// <summary>
        /// Values outside 0..1 place the text beyond the viewport, which only works with the
        /// Unrestricted movement type that StartScrolling sets.
        /// </summary>
        [SerializeField] private float _initialNormalizedPosition = 1.65f;
        [SerializeField] private float _endNormalizedPosition = -0.6f; 
        
        [SerializeField] private Text _creditsText;
        
        private ScrollRect _scrollRect;
        private Tween _scrollingTween;
        
        private ScrollRect.MovementType _initialMovementType;
        private bool _initialInertia;

        private void Start()
        {
            _scrollRect = this.GetComponentInChildren<ScrollRect>();
            
            _initialMovementType = _scrollRect.movementType;
            _initialInertia = _scrollRect.inertia;
            
            StartScrolling();
        }

        public void StopScrolling()
        {
            _scrollingTween.SafeKill();
            
            _scrollRect.movementType = _initialMovementType;
            _scrollRect.inertia = _initialInertia;
        }

        private void StartScrolling()
        {
            _creditsText.text = UnityEngine.Resources.Load<TextAsset>("credits").text;
            
            _scrollingTween.SafeKill();
            
            // Elastic or clamped movement would pull the content back inside its bounds and fight
            // the tween; velocity is zeroed so leftover inertia adds no drift.
            _scrollRect.movementType = ScrollRect.MovementType.Unrestricted;
            _scrollRect.velocity = Vector2.zero;
            
            _scrollRect.verticalNormalizedPosition = _initialNormalizedPosition;
            _scrollingTween = _scrollRect
                .DOVerticalNormalizedPos(_endNormalizedPosition, _scrollSpeed)
                .SetSpeedBased()
                .SetEase(Ease.Linear)
                .OnComplete(Close)
                .Play();
        }

        private void OnDestroy()
        {
            _scrollingTween?.SafeKill();
        }
    }
}
