/*
 * EventTrigger that can be locked to swallow pointer down, up, click, submit, scroll and every
 * drag callback it overrides, so none of the configured trigger entries for those events run while
 * it is locked. Only click and submit also raise Clicked, after the base handler. The instance
 * registers with UIManager in Awake and deregisters in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Controls.Base
{
    public class BaseEventTrigger : EventTrigger, IUIElement
    {
        public event Action Clicked = delegate { };
	
        protected bool IsLocked = false;

        public void Lock()
        {
            IsLocked = true;
        }

        public void Unlock()
        {
            IsLocked = false;
        }
	
        /// <summary>
        /// Unity calls this by name; a subclass that overrides it must call base.Awake to keep the
        /// UIManager registration.
        /// </summary>
        protected virtual void Awake()
        {
            UIManager.RegisterStatic(this);
        }

        protected virtual void OnDestroy()
        {
            UIManager.DeregisterStatic(this);
        }
	
        /// <summary>
        /// Down and up are gated as well as click, so a locked trigger fires none of its pointer
        /// entries, not just the click entry.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!IsLocked)
                base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            if (!IsLocked)
                base.OnPointerUp(eventData);
        }
    
        public override void OnPointerClick(PointerEventData eventData)
        {
            if (!IsLocked)
            {
                base.OnPointerClick(eventData);
                Clicked();
            }
        }

        public override void OnSubmit(BaseEventData eventData)
        {
            if (!IsLocked)
            {
                base.OnSubmit(eventData);
                Clicked();
            }
        }

        public override void OnScroll(PointerEventData data)
        {
            if (!IsLocked)
                base.OnScroll(data);
        }

        /// <summary>
        /// Gating the potential-drag hook too means no drag sequence gets its base handling while
        /// the trigger is locked.
        /// </summary>
        public override void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (!IsLocked)
                base.OnInitializePotentialDrag(eventData);
        }        

        public override void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsLocked)
                base.OnBeginDrag(eventData);
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (!IsLocked)
                base.OnEndDrag(eventData);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (!IsLocked)
                base.OnDrag(eventData);
        }
    }
}
