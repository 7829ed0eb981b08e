// Stand-in for the engine's UnityEngine.EventSystems: UIBehaviour, EventSystem, raycasters, BaseInput and the input modules (engine not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();

        [NonSerialized] private BaseInputModule m_CurrentInputModule;
        [NonSerialized] private GameObject m_CurrentSelected;
        [NonSerialized] private bool m_SelectionGuard;

        public static EventSystem current
        {
            get => _systems.Count > 0 ? _systems[0] : null;
            // Unity's setter moves a value to the front only if it is already an enabled event
            // system and logs an error otherwise, while this one inserts any non-null value at the
            // front, even one that is disabled.
            set
            {
                if (value == null)
                {
                    return;
                }
                _systems.Remove(value);
                _systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public BaseInputModule currentInputModule
        {
            // Unity's getter just returns the module chosen in Update, but this one searches the
            // components for an active module whenever the cached one is missing or inactive, so
            // it answers even before the first Update.
            get
            {
                if (m_CurrentInputModule == null || !m_CurrentInputModule.isActiveAndEnabled)
                {
                    m_CurrentInputModule = GetComponents<BaseInputModule>().FirstOrDefault(m => m.isActiveAndEnabled);
                }
                return m_CurrentInputModule;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _systems.Add(this);
        }

        protected override void OnDisable()
        {
            m_CurrentInputModule?.DeactivateModule();
            m_CurrentInputModule = null;
            _systems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            var modules = GetComponents<BaseInputModule>().Where(m => m.isActiveAndEnabled).ToArray();
            foreach (var module in modules)
            {
                module.UpdateModule();
            }
            // Unity falls back to the first supported module when none asks to activate, and skips
            // Process on the frame it switches modules, but here the current module becomes null
            // when none asks, and a newly chosen module is processed in the same frame.
            var active = modules.FirstOrDefault(m => m.IsModuleSupported() && m.ShouldActivateModule());
            if (!ReferenceEquals(active, m_CurrentInputModule))
            {
                if (m_CurrentInputModule != null)
                {
                    m_CurrentInputModule.DeactivateModule();
                }
                m_CurrentInputModule = active;
                active?.ActivateModule();
            }
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.Process();
            }
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // Unity logs an error when a selection is attempted while another is in progress, but
            // this returns silently.
            if (m_SelectionGuard || ReferenceEquals(selected, m_CurrentSelected))
            {
                return;
            }
            m_SelectionGuard = true;
            try
            {
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        // Every active raycast-target Graphic whose rect holds the point, front-most first. Rects of a
        // Screen Space Overlay canvas (or of no canvas) are in screen pixels; other canvases project through their camera.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(Graphic graphic, Canvas root, bool overlay, int order, List<int> path, Camera camera)>();
            // Graphics are found directly here, with no raycaster needed on the canvas, while in
            // Unity graphic hits come only from canvases that carry a GraphicRaycaster.
            foreach (var obj in FindObjectsOfType(typeof(Graphic)))
            {
                var graphic = (Graphic)obj;
                if (!graphic.isActiveAndEnabled || !graphic.raycastTarget || graphic.rectTransform == null)
                {
                    continue;
                }
                var root = RectTransformUtility.RootCanvas(graphic.transform);
                var camera = RectTransformUtility.CanvasCamera(root);
                if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, camera) ||
                    !PassesParents(graphic.transform, eventData.position, camera, out var order))
                {
                    continue;
                }
                var overlay = root == null || root.renderMode == RenderMode.ScreenSpaceOverlay;
                hits.Add((graphic, root, overlay, order, HierarchyPath(graphic.transform), camera));
            }
            // Unity's comparer also weighs camera depth, sorting layers and distance, but here an
            // overlay hit goes first, then the higher sortingOrder, then the later hierarchy path,
            // so a child, with its longer path, comes before its parent and a later sibling before
            // an earlier one.
            hits.Sort((a, b) =>
            {
                if (a.overlay != b.overlay)
                {
                    return a.overlay ? -1 : 1;
                }
                if (a.order != b.order)
                {
                    return b.order.CompareTo(a.order);
                }
                return -ComparePaths(a.path, b.path);
            });
            for (var i = 0; i < hits.Count; i++)
            {
                var hit = hits[i];
                raycastResults.Add(new RaycastResult
                {
                    gameObject = hit.graphic.gameObject,
                    module = hit.root != null ? hit.root.GetComponent<BaseRaycaster>() : null,
                    distance = 0f,
                    index = i,
                    depth = hit.path.Count
                });
            }
        }

        // Canvases above must be enabled, masks above must hold the point, canvas groups above must block raycasts.
        private static bool PassesParents(Transform start, Vector2 point, Camera camera, out int sortingOrder)
        {
            sortingOrder = 0;
            var sortingFound = false;
            var groupsChecked = false;
            for (var t = start; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null)
                {
                    if (!canvas.enabled)
                    {
                        return false;
                    }
                    if (!sortingFound && (canvas.overrideSorting || canvas.isRootCanvas))
                    {
                        sortingOrder = canvas.sortingOrder;
                        sortingFound = true;
                    }
                }
                var mask = t.GetComponent<Mask>();
                if (mask != null && mask.enabled && t != start && t is RectTransform maskRect &&
                    !RectTransformUtility.RectangleContainsScreenPoint(maskRect, point, camera))
                {
                    return false;
                }
                if (!groupsChecked)
                {
                    foreach (var group in t.GetComponents<CanvasGroup>())
                    {
                        if (!group.enabled)
                        {
                            continue;
                        }
                        if (!group.blocksRaycasts)
                        {
                            return false;
                        }
                        if (group.ignoreParentGroups)
                        {
                            groupsChecked = true;
                        }
                    }
                }
            }
            return true;
        }

        private static List<int> HierarchyPath(Transform transform)
        {
            var path = new List<int>();
            for (var t = transform; t != null; t = t.parent)
            {
                path.Insert(0, t.parent != null ? t.GetSiblingIndex() : t.gameObject.GetInstanceID());
            }
            return path;
        }

        private static int ComparePaths(List<int> a, List<int> b)
        {
            for (var i = 0; i < Math.Min(a.Count, b.Count); i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }
            return a.Count.CompareTo(b.Count);
        }

        public override string ToString() => $"EventSystem: selected {(m_CurrentSelected != null ? m_CurrentSelected.name : "none")}, module {currentInputModule}";
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        /// <summary>
        /// Returns null here, while in Unity this is abstract and GraphicRaycaster returns the
        /// camera of a non-overlay canvas, so pressEventCamera here is null unless a subclass
        /// overrides this.
        /// </summary>
        public virtual Camera eventCamera => null;
    }

    public class BaseInput : UIBehaviour
    {
        public virtual Vector2 mousePosition => Input.mousePosition;
        public virtual Vector2 mouseScrollDelta => Input.mouseScrollDelta;
        /// <summary>
        /// Always true here, while Unity's returns Input.mousePresent.
        /// </summary>
        public virtual bool mousePresent => true;
        /// <summary>
        /// Unity's returns Input.touchSupported, but this reports support only while touches are
        /// down.
        /// </summary>
        public virtual bool touchSupported => Input.touchCount > 0;
        public virtual int touchCount => Input.touchCount;

        public virtual bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);

        public virtual bool GetMouseButtonUp(int button) => Input.GetMouseButtonUp(button);

        public virtual bool GetMouseButton(int button) => Input.GetMouseButton(button);

        public virtual Touch GetTouch(int index) => Input.GetTouch(index);
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        [NonSerialized] protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
        [NonSerialized] protected BaseInput m_InputOverride;
        [NonSerialized] private BaseInput m_DefaultInput;
        [NonSerialized] private EventSystem m_EventSystem;

        public BaseInput input
        {
            get
            {
                if (m_InputOverride != null)
                {
                    return m_InputOverride;
                }
                if (m_DefaultInput == null)
                {
                    m_DefaultInput = GetComponents<BaseInput>().FirstOrDefault(i => i.enabled) ?? gameObject.AddComponent<BaseInput>();
                }
                return m_DefaultInput;
            }
        }

        protected EventSystem eventSystem => m_EventSystem != null ? m_EventSystem : m_EventSystem = GetComponent<EventSystem>();

        public abstract void Process();

        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;

        public virtual void DeactivateModule()
        {
        }

        public virtual void ActivateModule()
        {
        }

        public virtual void UpdateModule()
        {
        }

        public virtual bool IsModuleSupported() => true;

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (var candidate in candidates)
            {
                if (candidate.gameObject != null)
                {
                    return candidate;
                }
            }
            return new RaycastResult();
        }

        protected static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null)
            {
                return null;
            }
            for (var t1 = g1.transform; t1 != null; t1 = t1.parent)
            {
                for (var t2 = g2.transform; t2 != null; t2 = t2.parent)
                {
                    if (t1 == t2)
                    {
                        return t1.gameObject;
                    }
                }
            }
            return null;
        }

        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || currentPointerData.pointerEnter == null)
            {
                foreach (var hovered in currentPointerData.hovered.ToArray())
                {
                    ExecuteEvents.Execute(hovered, currentPointerData, ExecuteEvents.pointerExitHandler);
                }
                currentPointerData.hovered.Clear();
                if (newEnterTarget == null)
                {
                    currentPointerData.pointerEnter = null;
                    return;
                }
            }
            if (currentPointerData.pointerEnter == newEnterTarget && newEnterTarget != null)
            {
                return;
            }
            var commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);
            if (currentPointerData.pointerEnter != null)
            {
                for (var t = currentPointerData.pointerEnter.transform; t != null; t = t.parent)
                {
                    if (commonRoot != null && commonRoot.transform == t)
                    {
                        break;
                    }
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
                    currentPointerData.hovered.Remove(t.gameObject);
                }
            }
            currentPointerData.pointerEnter = newEnterTarget;
            for (var t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
                currentPointerData.hovered.Add(t.gameObject);
            }
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;

        [NonSerialized] protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();
        [NonSerialized] private readonly MouseState m_MouseState = new MouseState();

        public class MouseButtonEventData
        {
            public PointerEventData.FramePressState buttonState;
            public PointerEventData buttonData;

            public bool PressedThisFrame() =>
                buttonState == PointerEventData.FramePressState.Pressed || buttonState == PointerEventData.FramePressState.PressedAndReleased;

            public bool ReleasedThisFrame() =>
                buttonState == PointerEventData.FramePressState.Released || buttonState == PointerEventData.FramePressState.PressedAndReleased;
        }

        protected class ButtonState
        {
            public PointerEventData.InputButton button;
            public MouseButtonEventData eventData = new MouseButtonEventData();
        }

        protected class MouseState
        {
            private readonly List<ButtonState> m_TrackedButtons = new List<ButtonState>();

            public ButtonState GetButtonState(PointerEventData.InputButton button)
            {
                var state = m_TrackedButtons.FirstOrDefault(b => b.button == button);
                if (state == null)
                {
                    state = new ButtonState { button = button };
                    m_TrackedButtons.Add(state);
                }
                return state;
            }

            public void SetButtonState(PointerEventData.InputButton button, PointerEventData.FramePressState stateForMouseButton, PointerEventData data)
            {
                var state = GetButtonState(button);
                state.eventData.buttonState = stateForMouseButton;
                state.eventData.buttonData = data;
            }
        }

        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (!m_PointerData.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData(eventSystem) { pointerId = id };
                m_PointerData.Add(id, data);
                return true;
            }
            return false;
        }

        protected void RemovePointerData(PointerEventData data) => m_PointerData.Remove(data.pointerId);

        protected PointerEventData.FramePressState StateForMouseButton(int buttonId)
        {
            var pressed = input.GetMouseButtonDown(buttonId);
            var released = input.GetMouseButtonUp(buttonId);
            if (pressed && released)
            {
                return PointerEventData.FramePressState.PressedAndReleased;
            }
            if (pressed)
            {
                return PointerEventData.FramePressState.Pressed;
            }
            return released ? PointerEventData.FramePressState.Released : PointerEventData.FramePressState.NotChanged;
        }

        protected PointerEventData GetTouchPointerEventData(int index, Touch touch, out bool pressed, out bool released)
        {
            // The touch's list index is used as the pointer id, while Unity keys touch pointers by
            // fingerId, which stays with one finger while others lift.
            var created = GetPointerData(index, out var data, true);
            data.Reset();
            pressed = created || touch.phase == TouchPhase.Began;
            released = touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended;
            if (created)
            {
                data.position = touch.position;
            }
            data.delta = pressed ? Vector2.zero : touch.position - data.position;
            data.position = touch.position;
            data.button = PointerEventData.InputButton.Left;
            if (touch.phase == TouchPhase.Canceled)
            {
                data.pointerCurrentRaycast = new RaycastResult();
            }
            else
            {
                Raycast(data);
            }
            return data;
        }

        /// <summary>
        /// Only the left button is tracked, while Unity's version also fills the Right and Middle
        /// states, with pointer ids -2 and -3.
        /// </summary>
        protected virtual MouseState GetMousePointerEventData(int id)
        {
            var created = GetPointerData(kMouseLeftId, out var leftData, true);
            leftData.Reset();
            Vector2 position = input.mousePosition;
            if (created)
            {
                leftData.position = position;
            }
            leftData.delta = position - leftData.position;
            leftData.position = position;
            leftData.scrollDelta = input.mouseScrollDelta;
            leftData.button = PointerEventData.InputButton.Left;
            Raycast(leftData);
            m_MouseState.SetButtonState(PointerEventData.InputButton.Left, StateForMouseButton(0), leftData);
            return m_MouseState;
        }

        private void Raycast(PointerEventData data)
        {
            var system = eventSystem != null ? eventSystem : EventSystem.current;
            if (system == null)
            {
                data.pointerCurrentRaycast = new RaycastResult();
                return;
            }
            system.RaycastAll(data, m_RaycastResultCache);
            data.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
            m_RaycastResultCache.Clear();
        }

        protected virtual void ProcessMove(PointerEventData pointerEvent) =>
            HandlePointerExitAndEnter(pointerEvent, pointerEvent.pointerCurrentRaycast.gameObject);

        // The game's input module (CustomInputModule, the one the scenes use) does its own drags.
        protected virtual void ProcessDrag(PointerEventData pointerEvent)
        {
        }

        protected void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent)
        {
            var selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
            var system = eventSystem;
            if (system != null && selectHandler != system.currentSelectedGameObject)
            {
                system.SetSelectedGameObject(null, pointerEvent);
            }
        }

        // Press and release of one pointer: down, click when released over the pressed object, drop, end of drag.
        protected void ProcessPress(PointerEventData pointerEvent, bool pressed, bool released, bool touch)
        {
            var currentOverGo = pointerEvent.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                pointerEvent.eligibleForClick = true;
                pointerEvent.delta = Vector2.zero;
                pointerEvent.dragging = false;
                pointerEvent.useDragThreshold = true;
                pointerEvent.pressPosition = pointerEvent.position;
                pointerEvent.pointerPressRaycast = pointerEvent.pointerCurrentRaycast;
                DeselectIfSelectionChanged(currentOverGo, pointerEvent);
                if (touch && pointerEvent.pointerEnter != currentOverGo)
                {
                    HandlePointerExitAndEnter(pointerEvent, currentOverGo);
                    pointerEvent.pointerEnter = currentOverGo;
                }
                var newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.pointerDownHandler);
                if (newPressed == null)
                {
                    newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                }
                var time = Time.unscaledTime;
                if (newPressed != null && newPressed == pointerEvent.lastPress && time - pointerEvent.clickTime < 0.3f)
                {
                    pointerEvent.clickCount++;
                }
                else
                {
                    pointerEvent.clickCount = 1;
                }
                pointerEvent.clickTime = time;
                pointerEvent.pointerPress = newPressed;
                pointerEvent.rawPointerPress = currentOverGo;
                pointerEvent.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);
                if (pointerEvent.pointerDrag != null)
                {
                    ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.initializePotentialDrag);
                }
            }
            if (released)
            {
                ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);
                var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                if (pointerEvent.pointerPress != null && pointerEvent.pointerPress == clickHandler && pointerEvent.eligibleForClick)
                {
                    ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerClickHandler);
                }
                else if (pointerEvent.pointerDrag != null && pointerEvent.dragging)
                {
                    ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.dropHandler);
                }
                pointerEvent.eligibleForClick = false;
                pointerEvent.pointerPress = null;
                pointerEvent.rawPointerPress = null;
                if (pointerEvent.pointerDrag != null && pointerEvent.dragging)
                {
                    ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.endDragHandler);
                }
                pointerEvent.dragging = false;
                pointerEvent.pointerDrag = null;
                if (touch)
                {
                    HandlePointerExitAndEnter(pointerEvent, null);
                }
                else if (currentOverGo != pointerEvent.pointerEnter)
                {
                    HandlePointerExitAndEnter(pointerEvent, null);
                    HandlePointerExitAndEnter(pointerEvent, currentOverGo);
                }
            }
        }

        public override string ToString() => $"{GetType().Name}: {string.Join("; ", m_PointerData.Values)}";
    }

    public class StandaloneInputModule : PointerInputModule
    {
        /// <summary>
        /// Unity's Process also sends update-selected, move, submit and cancel events to the
        /// selected object and can skip input while the application lacks focus, but this one
        /// handles only pointers.
        /// </summary>
        public override void Process()
        {
            if (!ProcessTouchEvents() && input.mousePresent)
            {
                ProcessMouseEvent(0);
            }
        }

        private bool ProcessTouchEvents()
        {
            var count = input.touchCount;
            for (var i = 0; i < count; i++)
            {
                var pointer = GetTouchPointerEventData(i, input.GetTouch(i), out var pressed, out var released);
                ProcessPress(pointer, pressed, released, true);
                if (!released)
                {
                    ProcessMove(pointer);
                    ProcessDrag(pointer);
                }
                else
                {
                    RemovePointerData(pointer);
                }
            }
            return count > 0;
        }

        protected void ProcessMouseEvent(int id)
        {
            var mouseData = GetMousePointerEventData(id);
            var left = mouseData.GetButtonState(PointerEventData.InputButton.Left).eventData;
            ProcessPress(left.buttonData, left.PressedThisFrame(), left.ReleasedThisFrame(), false);
            ProcessMove(left.buttonData);
            ProcessDrag(left.buttonData);
            var scroll = left.buttonData.scrollDelta;
            if (scroll.sqrMagnitude > 0f)
            {
                var scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(left.buttonData.pointerCurrentRaycast.gameObject);
                ExecuteEvents.ExecuteHierarchy(scrollHandler, left.buttonData, ExecuteEvents.scrollHandler);
            }
        }
    }
}
