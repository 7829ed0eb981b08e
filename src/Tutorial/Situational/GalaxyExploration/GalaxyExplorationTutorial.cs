/*
 * Situational tutorial triggered by popups. Each time a GalaxyCoordinatesPopup is shown, it asks
 * the base class to try starting.
 */
using UI.Popup;
using Zenject;

namespace Tutorial.Situational.GalaxyExploration
{
    /// <summary>
    /// Туториал просмотра попапа по поиску галактик.
    /// </summary>
    public class GalaxyExplorationTutorial : AbstractTutorial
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
            // Popups of other types are ignored, and the attempt can still be refused by the base
            // class.
            if (popup is GalaxyCoordinatesPopup)
            {
                TryToStartTutorial();
            }
        }
        #endregion
    }
}
