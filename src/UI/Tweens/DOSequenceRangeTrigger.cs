using DG.Tweening;
using UnityEngine;

namespace UI.Tweens {
    /// <summary>
    /// Plays a set of DOTween animations once, when a trigger RectTransform first moves below the
    /// top edge of this rect. The top edge is taken as the pivot's world y plus half the sizeDelta
    /// height. While no trigger is set, nothing is checked. After firing, the component disables
    /// itself so the animations do not restart.
    /// </summary>
    public class DOSequenceRangeTrigger : MonoBehaviour {
        [SerializeField] private RectTransform _trigger;
        [SerializeField] private DOTweenAnimation[] _animations;

        private float _offset;
        private RectTransform _rectTransform;

        private void Awake() {
            _rectTransform = GetComponent<RectTransform>();
            _offset = _rectTransform.sizeDelta.y / 2f;
        }

        private void Update() {
            if (_trigger == null) return;

            if (_trigger.position.y < _rectTransform.position.y + _offset) {
                foreach (var animation in _animations) {
                    animation.DOPlay();
                }

                enabled = false;
            }
        }
        
        public void SetTrigger(RectTransform trigger) {
            _trigger = trigger;
        }
    }
}
