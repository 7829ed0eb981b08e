/*
 * Builds one reminder per configured free offer for non-premium players. An offer is skipped when
 * it is premium, has no push text, falls outside the player's level range, or has already been
 * taken. Each kept offer fires after its last-login delay. Its id is the base id plus the offer's
 * index, so skipped offers leave gaps but ids never collide within one call.
 */
using System.Collections.Generic;
using Data.FreeOffers;
using FreeOffers;
using Zenject;

namespace Utils.PushNotification
{
    public class FreeOfferPushNotification : PushNotificationBase
    {
        private const string ActionName = "";

        [Inject] private Data.PlayerData _playerData;
        [Inject] private Settings _settings;
        [Inject] private FreeOffersService _freeOffersService;


        protected override NotificationData[] ProcessNotifications()
        {
            // Premium players get no free offer reminders at all.
            if (_playerData.IsPremium)
                return new NotificationData[0];

            var notificationData = new List<NotificationData>();

            var offerSettings = _settings.FreeOffers.FreeOffers;

            for (var i = 0; i < offerSettings.Count; i++)
            {
                var offer = offerSettings[i];

                if (offer.Premium == true)
                    continue;
                if (string.IsNullOrEmpty(offer.PushText))
                    continue;
                // Both level bounds are inclusive. An offer for levels 5 to 10 is kept at 5 and at
                // 10.
                if (_playerData.PlayerLevel < offer.PlayerMinLevel)
                    continue;
                if (_playerData.PlayerLevel > offer.PlayerMaxLevel)
                    continue;
                if (_freeOffersService.IsFreeOfferTaken(offer))
                    continue;

                // The offset uses the settings index, not the count of kept offers. This keeps
                // each offer's id stable while others are filtered out.
                notificationData.Add(new NotificationData(id + i, GetLocalizedTextString(offer.PushText), ActionName,
                    offer.LastLoginDelay));
            }

            return notificationData.ToArray();
        }

        protected override void DrawInspectorInternal()
        {
        }
    }
}
