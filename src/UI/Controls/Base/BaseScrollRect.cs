/*
 * Extends Unity's ScrollRect with a lock flag that stops scrolling and dragging, and ties the
 * control's lifetime to UIManager. Lock and Unlock only set IsLocked. Each overridden scroll and
 * drag handler checks the flag when its event arrives and skips the base handler while it is set,
 * so the content stays still. Awake passes the control to UIManager.RegisterStatic before the base
 * Awake runs, and OnDestroy deregisters it before the base OnDestroy runs.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Controls.Base
{
    public class BaseScrollRect : ScrollRect, IUIElement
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

        public override void OnScroll(PointerEventData data)
        {
            if (!IsLocked)
            {
                base.OnScroll(data);
            }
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

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (!IsLocked)
            {
                base.OnEndDrag(eventData);
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (!IsLocked)
            {
                base.OnDrag(eventData);
            }
        }

        /// <summary>
        /// Supplies IUIElement's name from the Unity object name.
        /// </summary>
        string IUIElement.name => base.name;
    }
}
