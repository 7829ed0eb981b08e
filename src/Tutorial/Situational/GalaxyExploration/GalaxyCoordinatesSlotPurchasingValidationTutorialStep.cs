/*
 * Guard step that flags the tutorial for interruption when any coordinates slot is already
 * purchased, then completes at once.
 */
using GalaxyExploration;
using Zenject;

namespace Tutorial.Situational.GalaxyExploration
{
    public class GalaxyCoordinatesSlotPurchasingValidationTutorialStep : AbstractTutorialStep
    {
        [Inject]
        private readonly GalaxyExplorationService _galaxyExplorationService = default;

        protected override void OnStartStep()
        {
            TutorialShouldBeInterrupted = _galaxyExplorationService.IsAnySlotPurchased();
            CompleteStep();
        }
    }
}
