/*
 * Step that completes when a ScanCoordinatesPopup closes. It listens only between step start and
 * completion, through the base Subscribe and Unsubscribe.
 */
using UI.Popup;
using Zenject;

namespace Tutorial.Situational.GalaxyExploration
{
    /// <summary>
    /// Шаг сканирования на туториале поиска.
    /// </summary>
    public class GalaxyCoordinatesScanningTutorialStep : AbstractTutorialStep
    {
        [Inject]
        private readonly PopupManager _popupManager = default;

        protected override void SubscribeInternal()
        {
            _popupManager.PopupClosed += OnPopupClosed;
        }

        protected override void UnsubscribeInternal()
        {
            _popupManager.PopupClosed -= OnPopupClosed;
        }

        #region Event Handlers
        private void OnPopupClosed(IPopup popup)
        {
            // Popups of any other type closing are ignored.
            if (popup is ScanCoordinatesPopup)
            {
                CompleteStep();
            }
        }
        #endregion
    }
}
