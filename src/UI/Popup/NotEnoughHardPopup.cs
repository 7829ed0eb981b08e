/*
 * Leads from a hard-currency shortfall to the shop: the optional callback runs first, then the
 * popup closes, the shop opens and a tracking event is sent.
 */
using System;
using JetBrains.Annotations;

namespace UI.Popup
{
    public class NotEnoughHardPopup : Popup
    {
        private Action _goToShopCallback;

        [UsedImplicitly]
        public void CloseAndShowShop()
        {
            _goToShopCallback?.Invoke();
            Close();
            PopupManager.Instance.ShowShop();
            TrackerManager.Instance.SendEvent(TrackEventName.TE_ShopOpenNotEnough);
        }

        internal void SetShopCallback(Action goToShopCallback)
        {
            _goToShopCallback = goToShopCallback;
        }
    }
}
