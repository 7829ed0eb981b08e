/*
 * Extends Unity's Scrollbar with the same lock flag and UIManager registration as the other base
 * controls. While IsLocked is set, the pointer-down, potential-drag, begin-drag and drag handlers
 * return without calling the base. Neither clicking the track nor dragging the handle then moves
 * the value. The flag is read on each event, so locking during a drag stops movement from the next
 * drag event on.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Controls.Base
{
    public class BaseScrollbar : Scrollbar, IUIElement
    {
        protected bool IsLocked;
        public event Action Clicked = delegate { };

        public void Lock()
        {
            IsLocked = true;
        }

        public void Unlock()
        {
            IsLocked = false;
        }

        protected override void Awake()
        {
            UIManager.RegisterStatic(this);
            base.Awake();
        }

        protected override void OnDestroy()
        {
            UIManager.DeregisterStatic(this);
            base.OnDestroy();
        }

        public override void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (!IsLocked)
            {
                base.OnInitializePotentialDrag(eventData);
            }
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsLocked)
            {
                base.OnBeginDrag(eventData);
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (!IsLocked)
            {
                base.OnDrag(eventData);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!IsLocked)
            {
                base.OnPointerDown(eventData);
            }
        }

        /// <summary>
        /// Supplies IUIElement's name from the Unity object name.
        /// </summary>
        string IUIElement.name => base.name;
    }
}
