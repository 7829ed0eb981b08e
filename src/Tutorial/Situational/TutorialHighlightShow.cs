/*
 * Shows a highlight with the configured settings on the target found by the base class, and hides
 * it when the owning step completes.
 */
using UnityEngine;

namespace Tutorial.Situational
{
    /// <summary>
    /// Показать подсветку на игровом объекте с заданным именем.
    /// </summary>
    [RequireComponent(typeof(AbstractTutorialStep))]
    public class TutorialHighlightShow : AbstractTutorialGraphicOnObject
    {
        [SerializeField]
        private TutorialHighlightSettings _tutorialHighlightSettings = default;

        protected override void OnObjectFound(Transform targetTransform)
        {
            TutorialManager.ShowHighlight(_tutorialHighlightSettings, targetTransform);
        }

        protected override void OnStepCompleted(AbstractTutorialStep completedStep)
        {
            TutorialManager.HideHighlight();
        }
    }
}
