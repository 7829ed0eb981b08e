/*
 * Moves a RectTransform-based pointer onto a tutorial target. Setup records the target and
 * settings and picks how to convert the target's position: UI targets go through their root
 * Canvas, other targets go through the main camera. Setup then places the pointer once, and Update
 * repeats that placement every frame while following is on. Awake must run before Setup, because
 * placement writes to the RectTransform that Awake caches.
 */
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace Tutorial
{
    /// <summary>
    /// T ties each subclass to its own settings type, so Setup can take the fuller settings that
    /// subclass needs.
    /// </summary>
    public abstract class AbstractTutorialPointer <T> : MonoBehaviour
        where T : AbstractTutorialPointerSettings
    {
        private bool _followTarget;
        private Transform _target;
        private RectTransform _rectTarget;
        private bool _isTargetRect;
        protected RectTransform Transform;

        private bool _isTargetOverlay;
        private Camera _camera;
        private Canvas _canvas;

        private void Awake()
        {
            Transform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            if (_followTarget)
            {
                // Unity's overloaded null check turns true once the target is destroyed, and
                // following then stops for good.
                if (_target == null)
                {
                    _followTarget = false;
                }
                else
                {
                    CopyPosition();
                }
            }
        }

        private void CopyPosition()
        {
            Vector2 pos;
            if (_isTargetRect)
            {
                pos = PointerHelper.GetScreenCoordinatesOfCenter(_rectTarget, _canvas);
            }
            else
            {
                pos = PointerHelper.GetScreenCoordinatesOfCenterExplicit(_target, _camera);
            }

            Transform.position = pos;
        }

        public virtual void Setup([NotNull] T settings, [NotNull] Transform target)
        {
            _target = target;
            _followTarget = settings.FollowTarget;
            GetComponentInChildren<CanvasGroup>().alpha = settings.Alpha;

            // Determine if target transform is a RectTransform.
            _rectTarget = target as RectTransform;
            // Camera.main is read once here, so CopyPosition does not see a later change of main
            // camera.
            _camera = Camera.main;
            if (_rectTarget != null)
            {
                _isTargetRect = true;
                _canvas = _rectTarget.GetComponentInParent<Canvas>();
                if (_canvas != null) 
                {
                    // The root canvas is kept rather than the nearest one, so a target inside
                    // nested canvases is resolved through the top-level canvas.
                    _canvas = _canvas.rootCanvas;
                }
            }
            else
            {
                _isTargetRect = false;
                _canvas = null;
            }
            CopyPosition();
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
