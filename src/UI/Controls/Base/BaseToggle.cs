/*
 * Extends Unity's Toggle with a lock flag, UIManager registration and a Clicked event. Pointer
 * clicks and submit events are ignored while IsLocked is set. Otherwise the base Toggle handles
 * them first and Clicked is raised afterwards.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Controls.Base
{
    public class BaseToggle : Toggle, IUIElement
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

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (!IsLocked)
            {
                base.OnPointerClick(eventData);
                // Raised after the base handler, so listeners run once Toggle has processed the
                // click. The empty default delegate means no null check is needed.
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

        string IUIElement.name => base.name;
    }
}
