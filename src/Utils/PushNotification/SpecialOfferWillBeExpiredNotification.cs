using System.Collections.Generic;
using Data;
using SpecialOffers;
using UnityEngine;
using Zenject;

namespace Utils.PushNotification
{
    /// <summary>
    /// Warns the player a set time before the first available special offer expires, two hours by
    /// default. No notification is made when no offer exists or when less than that time is left.
    /// </summary>
    public class SpecialOfferWillBeExpiredNotification : PushNotificationBase
    {
        [SerializeField] private string _textId = "%SP_WILL_BE_EXPIRED_TEXT%";
        [SerializeField] private string _actionName = "Space Arena";
        [SerializeField] private int _timeLeftMaxValue = 2 * TimeInSeconds.HOUR;
        
        [Inject] private SpecialOfferService _specialOfferService;

        protected override NotificationData[] ProcessNotifications()
        {
            var notificationData = new List<NotificationData>();

            SpecialOffer specialOffer = _specialOfferService.GetFirstAvailableSpecialOffer(false);
            if (specialOffer == null)
                return notificationData.ToArray();

            // With 5 hours left and the default 2-hour margin, the notification fires in 3 hours.
            // With 2 hours or less left, the result is not positive and nothing is added.
            int timeLeft = (int)specialOffer.GetTimeLeft(false) - _timeLeftMaxValue;
            if (timeLeft > 0)
            {
                notificationData.Add(new NotificationData(id, GetLocalizedTextString(_textId), _actionName, timeLeft));
            }

            return notificationData.ToArray();
        }

        protected override void DrawInspectorInternal()
        {
        }
    }
}
