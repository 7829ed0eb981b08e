// Host (the engine's part): the project prefabs' settings for the social, options, rate and notification parts.
using System.Linq;
using Installers;
using PushNotification;
using UI.Controls;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.PushNotification;

namespace Host
{
    public static partial class Assets
    {
        static partial void ConfigureSocial(ProjectInstaller installer)
        {
            var popups = Placeholders.Get<PopupManager>(installer, "_popupManager");
            // The rate prompt's prefab is a RateGamePopup (the field's type is its base).
            Placeholders.Set(popups, "m_rateGamePrefab", PopupPrefab<RateGamePopup>(installer));
            // The network choice: one button per social network, each closing this popup.
            Placeholders.Set(popups, "_socialNetworkSelectPopup", Placeholders.Create<Popup>(name: "SocialNetworkSelectPopup", setup: select =>
            {
                foreach (var type in new[] { typeof(FacebookButton), typeof(VkButton) })
                {
                    Placeholders.Create(type, select.transform, setup: b =>
                    {
                        b.gameObject.AddComponent<Button>();
                        Placeholders.Set(b, "_popup", select);
                    });
                }
            }));

            // The VK invite popup lists the friends on plates, each with its invite button.
            ReplacePopupPrefab(installer, () => Placeholders.Prefab<InviteFriendsPopup>(setup: popup =>
                Placeholders.Set(popup, "_friendPlatePrefab", Placeholders.Prefab<FriendPanel>(name: "FriendPlate").transform)));

            // The notifications on the controller's object: come-back reminders after one and three days.
            var notifications = Placeholders.Get<PushNotificationController>(installer, "_notificationController");
            var comeback = notifications.gameObject.AddComponent<UserComebackPushNotification>();
            Placeholders.Set(comeback, "id", 100);
            var timers = comeback.Timers as System.Collections.Generic.List<TimeStringActionData>;
            foreach (var days in new[] { 1, 3 })
            {
                timers.Add(new TimeStringActionData { TimeData = days * 24 * 3600, TextStringId = "Your fleet is waiting, commander.", ActionNameStringId = "Spaceships" });
            }
        }

        private static void EnsureButton(Popup popup, string name, string method)
        {
            if (popup.transform.Find(name) == null)
            {
                Scenes.Button(popup.transform, name, popup, method);
            }
        }
    }
}
