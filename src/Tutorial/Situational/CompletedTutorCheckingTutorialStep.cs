/*
 * Guard step that flags the tutorial for interruption when the configured tutorial id is already
 * completed, then completes itself at once without waiting for input.
 */
using UnityEngine;
using Zenject;

namespace Tutorial.Situational
{
    /// <summary>
    /// Шаг проверки, выполнен ли заданный туториал.
    /// </summary>
    public class CompletedTutorCheckingTutorialStep : AbstractTutorialStep
    {
        [Inject]
        private readonly TutorialManager _tutorialManager = default;
        
        [SerializeField]
        private string completedTutorialId = default;
        
        protected override void OnStartStep()
        {
            TutorialShouldBeInterrupted = _tutorialManager.IsTutorialCompleted(completedTutorialId);
            CompleteStep();
        }
    }
}
