/*
 * Dropdown that registers itself with UIManager on Awake, deregisters on OnDestroy, and can be
 * locked so clicks and submits are swallowed. When it is unlocked, the base dropdown behaviour
 * runs first and then the Clicked event fires.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Controls.Base
{
    public class BaseDropdown : Dropdown, IUIElement
    {
        public event Action Clicked = delegate { };
	
        /// <summary>
        /// While true, pointer clicks and submits neither reach the base dropdown nor raise
        /// Clicked.
        /// </summary>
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
