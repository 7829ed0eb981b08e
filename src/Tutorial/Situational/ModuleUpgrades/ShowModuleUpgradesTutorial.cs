/*
 * Situational tutorial that tries to start when a ModuleUpgradesPopup is shown, but only while
 * upgrades can be shown and upgrading modules is not yet allowed.
 */
using UI.ModuleParameterUpgrade;
using UI.Popup;
using Zenject;

namespace Tutorial.Situational.ModuleUpgrades
{
    /// <summary>
    /// Туториал первого показа туториала улучшений.
    /// </summary>
    public class ShowModuleUpgradesTutorial : AbstractTutorial
    {
        [Inject]
        private readonly ModuleService _moduleService = default;

        /// <summary>
        /// Both parts must hold. Once CanUpgradeModules becomes true, this tutorial is no longer
        /// eligible.
        /// </summary>
        protected override bool TutorialCanBeStarted => _moduleService.CanShowModuleUpgrades 
                                                        && _moduleService.CanUpgradeModules == false;

        protected override void Subscribe()
        {
            PopupManager.PopupShown += OnPopupShown;
        }

        protected override void Unsubscribe()
        {
            PopupManager.PopupShown -= OnPopupShown;
        }

        #region Event handlers
        private void OnPopupShown(IPopup popup)
        {
            if (popup is ModuleUpgradesPopup)
            {
                TryToStartTutorial();
            }
        }
        #endregion
    }
}
