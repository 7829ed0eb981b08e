/*
 * Wraps the engine's standard button so it can be locked, and raises a parameterless Clicked event
 * after each pointer click or submit that the lock lets through. Awake registers the instance with
 * UIManager and OnDestroy deregisters it, through overridable Register and Deregister hooks.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Controls.Base
{
    public class BaseButton : Button, IUIElement
    {
        /// <summary>
        /// Starts with an empty handler, so Clicked() can be invoked without a null check even when
        /// nothing has subscribed.
        /// </summary>
        public event Action Clicked = delegate { };

        protected virtual bool IsLocked { get; set; }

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
            Register();
            
            base.Awake();
        }

        protected override void OnDestroy()
        {
            Deregister();
            
            base.OnDestroy();
        }

        protected virtual void Register()
        {
            UIManager.RegisterStatic(this);
        }

        protected virtual void Deregister()
        {
            UIManager.DeregisterStatic(this);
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
    }
}
