/*
 * Base popup that reports showing and closing to the PopupManager singleton when one exists. It
 * raises Closed whenever the object is disabled and destroys its GameObject on Close.
 */
using System;
using System.Collections;
using UnityEngine;
using Zenject;

namespace UI.Popup
{
    public class Popup : MonoBehaviour, IPopup
    {
        public event Action Closed;

        GameObject IPopup.gameObject => gameObject;

        public virtual bool CloseOnEscapePressed { get; set; } = true;

        public virtual void Close()
        {
            // Unity's overloaded equality makes a destroyed popup compare equal to null, so a
            // second Close does nothing.
            if (this == null)
            {
                return;
            }
            
            Destroy(gameObject);
        }

        protected virtual void OnEnable()
        {
            if (BehaviourSingleton<PopupManager>.Instance != null)
            {
                BehaviourSingleton<PopupManager>.Instance.OnPopupShown(this);
            }
        }

        private void OnDisable()
        {
            // Runs on any disable, including destruction, so Closed also fires if the object is
            // only deactivated.
            Closed?.Invoke();
            if (BehaviourSingleton<PopupManager>.Instance != null)
            {
                BehaviourSingleton<PopupManager>.Instance.OnPopupClosed(this);
            }
            OnDisableInternal();
        }

        protected virtual void OnDisableInternal()
        {
        }

        public virtual void OnEscapePressed()
        {
            if (!CloseOnEscapePressed)
            {
                return;
            }
            
            Close();
        }

        public void RaiseOnceOnClose(Action onClose = null)
        {
            if (onClose == null) return;
            
            // The local handler removes itself before calling onClose, so the callback runs at
            // most once.
            Closed += OnceOnClose;
            
            void OnceOnClose()
            {
                Closed -= OnceOnClose;
                onClose();
            }
        }
        
        public IEnumerator WaitForClosing()
        {
            var closed = false;
            RaiseOnceOnClose(() => closed = true);
            // Waits until Closed fires and keeps waiting if it never does.
            yield return new WaitUntil(() => closed);
        }
    }
}
