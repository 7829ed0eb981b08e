/*
 * Situational tutorial that tries to start each time a RefillEnergyPopup is shown.
 */
using UI.Popup;
using Zenject;

namespace Tutorial.Situational.GalaxyExploration
{
    /// <summary>
    /// Туториал восстановления энергии сканера.
    /// </summary>
    public class ScannerEnergyTutorial : AbstractTutorial
    {
        [Inject] 
        private PopupManager _popupManager = default;

        protected override void Subscribe()
        {
            _popupManager.PopupShown += OnPopupShown;
        }

        protected override void Unsubscribe()
        {
            _popupManager.PopupShown -= OnPopupShown;
        }

        #region Event Handlers
        private void OnPopupShown(IPopup popup)
        {
            // Only the refill popup counts, and other popup types are ignored.
            if (popup is RefillEnergyPopup)
            {
                TryToStartTutorial();
            }
        }
        #endregion
    }
}
