/*
 * Puts a pointer on a target found by the base class. It also unlocks the target along with the
 * step's unlock list, disables long clicks for the duration and completes the step on a normal
 * click. When the step completes, the click handler is detached and long clicks are restored.
 */
using System.Collections.Generic;
using UI;
using UI.Buttons;
using UI.Controls;
using UnityEngine;
using Zenject;

namespace Tutorial.Situational
{
    /// <summary>
    /// Показать стрелку указатель на игровом объекте с заданным именем.
    /// </summary>
    [RequireComponent(typeof(AbstractTutorialStep))]
    public class TutorialPointerShow : AbstractTutorialGraphicOnObject
    {
        [Inject] 
        private UIManager _uiManager = default;

        /// <summary>
        /// Должен ли таргет быть на вершине иерархии(во всём канвасе)
        /// </summary>
        [SerializeField]
        private bool _setFirstSiblingForTarget = false;
        [SerializeField]
        private TutorialPointerSettings _pointerSettings = default;
        
        private Transform _pointer = null;

        private IUIElement _uiElement = default;
        
        private LongClickButton _longClickButton = default;
        
        protected override void OnObjectFound(Transform targetTransform)
        {
            // The target is expected to carry an IUIElement, whose click completes the step.
            _uiElement = targetTransform.GetComponent<IUIElement>();
            _uiElement.Clicked += OnElementClick;

            // The search includes inactive children. Long click is turned off so that only a
            // normal click counts.
            _longClickButton = targetTransform.GetComponentInChildren<LongClickButton>(true);
            if (_longClickButton != null)
            {
                _longClickButton.LongClickEnabled = false;
            }
            
            TutorialManager.ShowPointer(_pointerSettings, targetTransform);
            
            // Copies the step's unlock list and adds the target's name, so the target stays usable
            // while the rest remains locked.
            List<string> elementsToUnlock = new List<string>(TutorialStep.UnlockElements)
                {
                    _uiElement.name
                };
            _uiManager.Unlock(elementsToUnlock.ToArray());
            
            if (_setFirstSiblingForTarget)
            {
                targetTransform.SetAsFirstSibling();
            }
            
        }

        private void OnElementClick()
        {
            // The pointer is hidden before completing, since completion fires OnStepCompleted.
            TutorialManager.HidePointer();
            TutorialStep.CompleteStep();
        }

        protected override void OnStepCompleted(AbstractTutorialStep completedStep)
        {
            _uiElement.Clicked -= OnElementClick;
            
            if (_longClickButton != null)
            {
                _longClickButton.LongClickEnabled = true;
            }
        }
    }
}
