/*
 * Moves the object to a world waypoint while shrinking it to a uniform end scale over the same
 * duration. The object can optionally be destroyed when the move finishes.
 */
using DG.Tweening;
using UnityEngine;

namespace UI.Tweens {
    public class MoveToTween : MonoBehaviour {
        [SerializeField] private float _duration = 1f;
        [SerializeField] private bool _destroyOnEnd;
        [SerializeField] private float _endScale = 0.1f;

        public void MoveTo(Vector3 waypoint) {
            // Insert at 0 starts the scale tween together with the move instead of after it.
            var tween = DOTween.Sequence()
                .Append(transform.DOMove(waypoint, _duration, false))
                .Insert(0, transform.DOScale(_endScale, _duration));
            
            if (_destroyOnEnd) {
                tween.onComplete = () => Destroy(gameObject);
            }
            
            tween.Play();
        }
    }
}
