/*
 * Step that completes on the first GalaxyCoordinatesSlotPurchasedEvent. It listens only while the
 * step is running.
 */
using Events.Purchase;

namespace Tutorial.Situational.GalaxyExploration
{
    /// <summary>
    /// Шаг покупки слота координат на туториале поиска.
    /// </summary>
    public class GalaxyCoordinatesSlotPurchasingTutorialStep : AbstractTutorialStep
    {
        protected override void SubscribeInternal()
        {
            // The event data is not inspected, so any slot purchase counts.
            EventManager.Attach<GalaxyCoordinatesSlotPurchasedEvent>(OnSlotPurchased);
        }

        protected override void UnsubscribeInternal()
        {
            EventManager.Detach<GalaxyCoordinatesSlotPurchasedEvent>(OnSlotPurchased);
        }

        #region Event handlers
        private void OnSlotPurchased(GalaxyCoordinatesSlotPurchasedEvent eventData)
        {
            CompleteStep();
        }
        #endregion
    }
}
