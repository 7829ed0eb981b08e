/*
 * Step that waits for a parameter upgrade to finish. It completes on
 * ParameterUpgradeCompletedEvent, or at once when there is no ModuleUpgradesPopup or its upgrade
 * tween was already clicked through.
 */
using Data.Modules;
using Events;
using UI.ModuleParameterUpgrade;
using UI.Popup;
using Zenject;

namespace Tutorial.Situational.ModuleUpgrades
{
    /// <summary>
    /// Ожидание завершения улучшения параметра при прохождении туториала улучшения параметров модуля.
    /// </summary>
    public class WaitWhileParameterUpgradeCompletedStep : AbstractTutorialStep
    {
        [Inject]
        private readonly PopupManager _popupManager = default;

        protected override void SubscribeInternal()
        {
            EventManager.Attach<ParameterUpgradeCompletedEvent>(ParameterUpgraded);
        }

        protected override void UnsubscribeInternal()
        {
            EventManager.Detach<ParameterUpgradeCompletedEvent>(ParameterUpgraded);
        }

        protected override void OnStartStep()
        {
            IPopup popup = _popupManager.GetFirstOrDefault(x => x is ModuleUpgradesPopup);
            // With no upgrade popup open there is nothing to wait for, so the step ends
            // immediately.
            if (popup == null)
            {
                CompleteStep();
                return;
            }

            ParameterUpgradeTween tween = (popup as ModuleUpgradesPopup)?.ParameterUpgradeTween;
            // The bool cast uses Unity's object check, which is false for null or destroyed
            // tweens. Otherwise the step waits for the event.
            if ((bool) tween && tween.ClickedToContinue)
            {
                CompleteStep();
            }
        }

        #region Event handlers
        private void ParameterUpgraded(ParameterUpgradeCompletedEvent args)
        {
            CompleteStep();
        }
        #endregion
    }
}
