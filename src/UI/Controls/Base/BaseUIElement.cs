/*
 * Base for custom MonoBehaviour UI elements: subclasses get a lock flag they can only read,
 * overridable Lock and Unlock, and registration with UIManager from Awake until OnDestroy. An
 * override of Awake or OnDestroy must call the base to keep that registration.
 */
using UnityEngine;

namespace UI.Controls.Base
{
    public abstract class BaseUIElement : MonoBehaviour, IUIElement
    {
        protected bool IsLocked { get; private set; }
        
        public virtual void Lock()
        {
            IsLocked = true;
        }

        public virtual void Unlock()
        {
            IsLocked = false;
        }

        protected virtual void Awake()
        {
            UIManager.RegisterStatic(this);
        }

        protected virtual void OnDestroy()
        {
            UIManager.DeregisterStatic(this);
        }

        public event System.Action Clicked = delegate { };
        string IUIElement.name => name;
    }
}
