// Stand-in for the engine's UnityEngine.Canvas, CanvasGroup, RenderMode, TextAnchor and RectTransformUtility (engine not available here).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only the overlay mode is declared here, while Unity also has ScreenSpaceCamera and
    /// WorldSpace, which CanvasCamera below would map to the canvas's world camera.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay }

    public enum TextAnchor { UpperLeft }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;

        internal bool isRootCanvas
        {
            get
            {
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    if (t.GetComponent<Canvas>() != null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public Canvas rootCanvas => RectTransformUtility.RootCanvas(transform) ?? this;

        /// <summary>
        /// Empty in this stub, unlike Unity's version, which brings the layout and geometry of
        /// every canvas up to date.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float _alpha = 1f;

        public float alpha { get => _alpha; set => _alpha = Math.Clamp(value, 0f, 1f); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public static class RectTransformUtility
    {
        internal static Canvas RootCanvas(Transform start)
        {
            Canvas root = null;
            for (var t = start; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null)
                {
                    root = canvas;
                }
            }
            return root;
        }

        // The camera a canvas is seen through; null means its rects are in screen pixels.
        internal static Camera CanvasCamera(Canvas root) =>
            root != null && root.renderMode != RenderMode.ScreenSpaceOverlay && root.worldCamera != null ? root.worldCamera : null;

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin;
            Vector3 direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                direction = Vector3.forward;
            }
            else
            {
                origin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 1f));
                direction = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 2f)) - origin;
                if (direction.sqrMagnitude < 1e-12f)
                {
                    direction = cam.transform.forward;
                }
            }
            var normal = rect.rotation * Vector3.back;
            var denominator = Vector3.Dot(direction, normal);
            if (Math.Abs(denominator) < 1e-6f)
            {
                return false;
            }
            var distance = Vector3.Dot(rect.position - origin, normal) / denominator;
            worldPoint = origin + direction * distance;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world))
            {
                return false;
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local))
            {
                return false;
            }
            var r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
    }
}
