// Stand-in for the engine's UnityEngine.UI.ScrollRect: dragging and scrolling move the content, with clamping, elasticity and inertia (engine not available here).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private RectTransform m_Viewport;
        [NonSerialized] private Vector2 m_Velocity;
        [NonSerialized] private bool m_Dragging;
        [NonSerialized] private Vector2 m_PointerStartLocalCursor;
        [NonSerialized] private Vector2 m_ContentStartPosition;
        [NonSerialized] private Vector2 m_PrevPosition;
        // Kept for an axis whose content does not exceed the view (nothing to scroll there).
        [NonSerialized] private Vector2 m_StoredNormalized = new Vector2(0f, 1f);

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }

        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

        protected override void OnDisable()
        {
            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        // View and content bounds in the view's local space; content smaller than the view is padded to it around its pivot.
        private void GetBounds(out Vector2 viewMin, out Vector2 viewMax, out Vector2 contentMin, out Vector2 contentMax)
        {
            var view = viewRect;
            var r = view.rect;
            viewMin = new Vector2(r.xMin, r.yMin);
            viewMax = new Vector2(r.xMax, r.yMax);
            if (m_Content == null)
            {
                contentMin = viewMin;
                contentMax = viewMax;
                return;
            }
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            contentMin = new Vector2(float.MaxValue, float.MaxValue);
            contentMax = new Vector2(float.MinValue, float.MinValue);
            foreach (var corner in corners)
            {
                Vector2 local = view.InverseTransformPoint(corner);
                contentMin = Vector2.Min(contentMin, local);
                contentMax = Vector2.Max(contentMax, local);
            }
            for (var axis = 0; axis < 2; axis++)
            {
                var excess = (viewMax[axis] - viewMin[axis]) - (contentMax[axis] - contentMin[axis]);
                if (excess > 0f)
                {
                    contentMin[axis] -= excess * m_Content.pivot[axis];
                    contentMax[axis] += excess * (1f - m_Content.pivot[axis]);
                }
            }
        }

        private float HiddenLength(int axis, out Vector2 viewMin, out Vector2 contentMin)
        {
            GetBounds(out viewMin, out var viewMax, out contentMin, out var contentMax);
            return (contentMax[axis] - contentMin[axis]) - (viewMax[axis] - viewMin[axis]);
        }

        private float GetNormalizedPosition(int axis)
        {
            var hidden = HiddenLength(axis, out var viewMin, out var contentMin);
            if (m_Content == null || hidden <= 0.001f)
            {
                // When the content does not exceed the view, Unity's ScrollRect returns 0 or 1
                // depending on where the view sits against the content. This stub instead returns
                // the last value set on this axis, which starts at (0, 1).
                return m_StoredNormalized[axis];
            }
            return (viewMin[axis] - contentMin[axis]) / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            m_StoredNormalized[axis] = value;
            var hidden = HiddenLength(axis, out var viewMin, out var contentMin);
            m_Velocity[axis] = 0f;
            if (m_Content == null || hidden <= 0.001f)
            {
                return;
            }
            var position = m_Content.anchoredPosition;
            position[axis] += viewMin[axis] - value * hidden - contentMin[axis];
            if (Math.Abs(position[axis] - m_Content.anchoredPosition[axis]) > 0.01f)
            {
                m_Content.anchoredPosition = position;
            }
        }

        private void SetContentAnchoredPosition(Vector2 position)
        {
            if (m_Content == null)
            {
                return;
            }
            var current = m_Content.anchoredPosition;
            if (!m_Horizontal)
            {
                position.x = current.x;
            }
            if (!m_Vertical)
            {
                position.y = current.y;
            }
            if (position != current)
            {
                m_Content.anchoredPosition = position;
            }
        }

        // How far the content must move back so that, after moving by delta, it covers the view.
        private Vector2 CalculateOffset(Vector2 delta)
        {
            var offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted || m_Content == null)
            {
                return offset;
            }
            GetBounds(out var viewMin, out var viewMax, out var contentMin, out var contentMax);
            for (var axis = 0; axis < 2; axis++)
            {
                if (axis == 0 && !m_Horizontal || axis == 1 && !m_Vertical)
                {
                    continue;
                }
                var min = contentMin[axis] + delta[axis];
                var max = contentMax[axis] + delta[axis];
                if (min > viewMin[axis] + 0.001f)
                {
                    offset[axis] = viewMin[axis] - min;
                }
                else if (max < viewMax[axis] - 0.001f)
                {
                    offset[axis] = viewMax[axis] - max;
                }
            }
            return offset;
        }

        private static float RubberDelta(float overStretching, float viewSize) =>
            viewSize <= 0f ? 0f : (1f - 1f / (Math.Abs(overStretching) * 0.55f / viewSize + 1f)) * viewSize * Math.Sign(overStretching);

        public virtual void StopMovement() => m_Velocity = Vector2.zero;

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive())
            {
                return;
            }
            var delta = data.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal)
            {
                if (Math.Abs(delta.x) > Math.Abs(delta.y))
                {
                    delta.y = delta.x;
                }
                delta.x = 0f;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Math.Abs(delta.y) > Math.Abs(delta.x))
                {
                    delta.x = delta.y;
                }
                delta.y = 0f;
            }
            if (m_Content == null)
            {
                return;
            }
            var position = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped)
            {
                position += CalculateOffset(position - m_Content.anchoredPosition);
            }
            SetContentAnchoredPosition(position);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_Velocity = Vector2.zero;
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
            {
                return;
            }
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() ||
                !RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out var local))
            {
                return;
            }
            var position = m_ContentStartPosition + (local - m_PointerStartLocalCursor);
            var offset = CalculateOffset(position - m_Content.anchoredPosition);
            position += offset;
            if (m_MovementType == MovementType.Elastic)
            {
                var size = viewRect.rect.size;
                if (offset.x != 0f)
                {
                    position.x -= RubberDelta(offset.x, size.x);
                }
                if (offset.y != 0f)
                {
                    position.y -= RubberDelta(offset.y, size.y);
                }
            }
            SetContentAnchoredPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_Dragging = false;
            }
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null)
            {
                return;
            }
            var deltaTime = Time.unscaledDeltaTime;
            var offset = CalculateOffset(Vector2.zero);
            if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero) && deltaTime > 0f)
            {
                var position = m_Content.anchoredPosition;
                for (var axis = 0; axis < 2; axis++)
                {
                    if (m_MovementType == MovementType.Elastic && offset[axis] != 0f)
                    {
                        // Unity eases an elastic overshoot back with Mathf.SmoothDamp, using the
                        // elasticity as the smoothing time and keeping the resulting speed as
                        // velocity. This stub moves a linear fraction deltaTime / elasticity of
                        // the offset per frame and zeroes the velocity. For example, 0.016 / 0.1
                        // moves 16% of the offset, and the fraction is capped at all of it.
                        position[axis] += offset[axis] * Mathf.Clamp01(deltaTime / Math.Max(m_Elasticity, 1e-4f));
                        m_Velocity[axis] = 0f;
                    }
                    else if (m_Inertia)
                    {
                        m_Velocity[axis] *= (float)Math.Pow(m_DecelerationRate, deltaTime);
                        if (Math.Abs(m_Velocity[axis]) < 1f)
                        {
                            m_Velocity[axis] = 0f;
                        }
                        position[axis] += m_Velocity[axis] * deltaTime;
                    }
                    else
                    {
                        m_Velocity[axis] = 0f;
                    }
                }
                if (m_MovementType == MovementType.Clamped)
                {
                    position += CalculateOffset(position - m_Content.anchoredPosition);
                }
                SetContentAnchoredPosition(position);
            }
            if (m_Dragging && m_Inertia && deltaTime > 0f)
            {
                var newVelocity = (m_Content.anchoredPosition - m_PrevPosition) / deltaTime;
                m_Velocity = Vector2.Lerp(m_Velocity, newVelocity, deltaTime * 10f);
            }
            // Unlike Unity's ScrollRect, nothing here raises a value-changed event or updates
            // scrollbars when the content moves. Only the position is kept, so the next frame can
            // derive the drag velocity from it.
            m_PrevPosition = m_Content.anchoredPosition;
        }
    }
}
