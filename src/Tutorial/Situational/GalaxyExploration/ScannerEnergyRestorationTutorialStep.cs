/*
 * Step that completes either at once, if the scanner energy is already full, or when a
 * ScannerEnergyRestoredEvent arrives while the step is running.
 */
using Events;
using GalaxyExploration;
using Zenject;

namespace Tutorial.Situational.GalaxyExploration
{
    /// <summary>
    /// Шаг восстановления энергии сканера на туториале поиска.
    /// </summary>
    public class ScannerEnergyRestorationTutorialStep : AbstractTutorialStep
    {
        [Inject]
        private readonly GalaxyExplorationService _galaxyExplorationService = default;

        protected override void SubscribeInternal()
        {
            EventManager.Attach<ScannerEnergyRestoredEvent>(OnEnergyRestored);
        }

        protected override void UnsubscribeInternal()
        {
            EventManager.Detach<ScannerEnergyRestoredEvent>(OnEnergyRestored);
        }

        protected override void OnStartStep()
        {
            // If CompleteStep runs here, StartStep sees _stepStarted already cleared and does not
            // raise StepStarted.
            if (_galaxyExplorationService.IsEnergyFull())
            {
                CompleteStep();
            }
        }

        #region Event handlers
        private void OnEnergyRestored(ScannerEnergyRestoredEvent eventData)
        {
            CompleteStep();
        }
        #endregion
    }
}
