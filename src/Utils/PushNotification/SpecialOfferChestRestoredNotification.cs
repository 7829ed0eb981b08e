/*
 * Schedules one notification for when the first special offer chest under restoration finishes
 * restoring. The delay is its restoration expiry minus the current startup-relative time. Nothing
 * is produced when no chest is restoring.
 */
using System.Collections.Generic;
using Data;
using Data.SpecialOffer;
using Services;
using SpecialOffers;
using UnityEngine;
using Zenject;

namespace Utils.PushNotification
{
    public class SpecialOfferChestRestoredNotification : PushNotificationBase
    {
        [SerializeField] private string _textId = "%SP_CHEST_RESTORED_TEXT%";
        [SerializeField] private string _actionName = "Space Arena";

        [Inject] private SpecialOfferService _specialOfferService;
        [Inject] private ITimeService _timeService;

        protected override NotificationData[] ProcessNotifications()
        {
            var notificationData = new List<NotificationData>();

            StarterPackData chest = _specialOfferService.GetFirstChestOnRestoration();
            if (chest == null)
                return notificationData.ToArray();

            // The expiry is compared with time since startup, so both values must use the same
            // clock. A past expiry gives a negative delay, which is then skipped at registration.
            var realTime = chest.ChestRestorationExpiredTime - _timeService.RealtimeSinceStartup;
            notificationData.Add(new NotificationData(id, GetLocalizedTextString(_textId), _actionName, (int)realTime));

            return notificationData.ToArray();
        }

        protected override void DrawInspectorInternal()
        {
        }
    }
}
