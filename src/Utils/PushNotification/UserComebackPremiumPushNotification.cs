using System.Linq;
using Data;
using UnityEngine;
using Zenject;

namespace Utils.PushNotification
{
    /// <summary>
    /// Sends premium players one comeback notification built from a randomly chosen configured
    /// timer, always under the base id. Non-premium players and an empty timer list produce
    /// nothing.
    /// </summary>
    public class UserComebackPremiumPushNotification : UserComebackPushNotification
    {
        [Inject] private PlayerData _playerData;

        protected override NotificationData[] ProcessNotifications()
        {
            // The timers are copied to a list so the empty check and the random pick work on the
            // same items.
            var timers = Timers.ToList();

            if (!_playerData.IsPremium || timers.IsEmpty())
                return new NotificationData[0];

            var timer = timers.GetRandomItem();
            var notificationData = new NotificationData(
                id,
                GetLocalizedTextString(timer.TextStringId),
                timer.ActionNameStringId,
                timer.TimeData);

            return new[] { notificationData };
        }
        
    }
}
