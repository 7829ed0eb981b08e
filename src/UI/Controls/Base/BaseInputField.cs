/*
 * Input field with the same lock and Clicked pattern as the other base controls: while it is
 * locked, clicks, pointer down, submits and drags all skip the base input field handling.
 * UIManager registration happens before base.Awake, and deregistration happens before
 * base.OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Controls.Base
{
    public class BaseInputField : InputField, IUIElement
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
	
        public override void OnPointerClick(PointerEventData eventData)
        {
            if (!IsLocked)
            {
                base.OnPointerClick(eventData);
                Clicked();
            }
        }

        /// <summary>
        /// Pointer down is gated separately from the click, so a locked field receives no press at
        /// all, not just no click.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!IsLocked)
                base.OnPointerDown(eventData);
        }

        /// <summary>
        /// Submit also raises Clicked, so keyboard or gamepad submission counts as a click for
        /// subscribers.
        /// </summary>
        public override void OnSubmit(BaseEventData eventData)
        {
            if (!IsLocked)
            {
                base.OnSubmit(eventData);
                Clicked();
            }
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
