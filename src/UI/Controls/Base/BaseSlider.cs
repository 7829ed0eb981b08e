/*
 * Extends Unity's Slider with a lock flag and with UIManager registration tied to Awake and
 * OnDestroy. While IsLocked is set, pointer-down, potential-drag and drag events skip the base
 * handlers, so pointer input cannot change the value. Lock and Unlock only flip the flag and leave
 * the current value as it is.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Controls.Base
{
    public class BaseSlider : Slider, IUIElement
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
