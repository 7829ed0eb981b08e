using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UI {
    /// <summary>
    /// Reveals ship cells one by one as a horizontal line moves over them. Each frame, this
    /// transform's position is passed through ScreenToWorldPoint. Cells whose world y is above the
    /// result are activated and removed from the list. When none remain, the component disables
    /// itself and calls the completion callback once. A separate scan-line tween animates the
    /// line's anchors and pivot. Reset restores the anchors captured in Awake.
    /// </summary>
    public class VerticalCellsUpdater : MonoBehaviour {
        [SerializeField] private float _scanLineDuration;
        [SerializeField] private RectTransform _scanLine;

        private Transform _transform;
        private Camera _camera;
        private List<ShipCell> _cells;
        private Action _onComplete;
        private Tween _introTween;
        private Vector2 _startAnchorMin;
        private Vector2 _startAnchorMax;

        private void Awake() {
            _transform = transform;
            
            // The starting anchors are captured once so Reset can restore them before every scan.
            _startAnchorMin = _scanLine.anchorMin;
            _startAnchorMax = _scanLine.anchorMax;

            // Stays disabled until Init supplies both cells and a camera.
            enabled = !_cells.IsNullOrEmpty() && _camera != null;
        }

        private void Update() {
            // This transform's position is treated as screen coordinates for the conversion.
            var screenPosY = _camera.ScreenToWorldPoint(_transform.position).y;

            // Iterates backwards so RemoveAt does not skip the next cell.
            for (int i = _cells.Count - 1; i >= 0; i--) {
                var cell = _cells[i];

                if (cell.Transform.position.y > screenPosY) {
                    cell.gameObject.SetActive(true);

                    _cells.RemoveAt(i);
                }
            }

            if (_cells.Count == 0) {
                enabled = false;
                _onComplete?.Invoke();
            }
        }

        private void OnDestroy() {
            _introTween.SafeKill();
        }

        public void Init(Camera newCamera, List<ShipCell> cells, Action onComplete) {
            _camera = newCamera;
            // The list is held by reference, and revealed cells are removed from the caller's own
            // list.
            _cells = cells;
            enabled = !_cells.IsNullOrEmpty() && _camera != null;
            _onComplete = onComplete;

            Reset();
        }

        public bool IsCompleted() {
            // True when the scan line sits at the end anchors that PlayScan tweens to.
            return _scanLine.anchorMin == Vector2.zero && _scanLine.anchorMax == Vector2.right;
        }

        public void Reset() {
            _introTween.SafeKill();
            _scanLine.anchorMin = _startAnchorMin;
            _scanLine.anchorMax = _startAnchorMax;
        }

        public void PlayScan(TweenCallback onComplete) {
            Reset();
            
            // The three joined tweens run together with linear easing. They collapse the scan line
            // onto the bottom edge, with min (0,0), max (1,0) and pivot y 1. Reset beforehand
            // kills any running scan.
            _introTween = DOTween.Sequence()
                .Join(_scanLine.DOAnchorMin(Vector2.zero, _scanLineDuration, false)
                    .SetEase(Ease.Linear))
                .Join(_scanLine.DOAnchorMax(Vector2.right, _scanLineDuration, false)
                    .SetEase(Ease.Linear))
                .Join(_scanLine.DOPivotY(1f, _scanLineDuration)
                    .SetEase(Ease.Linear))
                .OnComplete(onComplete)
                .Play();
        }
    }
}
