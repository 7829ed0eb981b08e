/*
 * Guard step that flags the tutorial for interruption when the scanner energy is not full, then
 * completes at once.
 */
using GalaxyExploration;
using Zenject;

namespace Tutorial.Situational.GalaxyExploration
{
    public class ScannerEnergyValidationTutorialStep : AbstractTutorialStep
    {
        [Inject]
        private readonly GalaxyExplorationService _galaxyExplorationService = default;

        protected override void OnStartStep()
        {
            TutorialShouldBeInterrupted = !_galaxyExplorationService.IsEnergyFull();
            CompleteStep();
        }
    }
}
