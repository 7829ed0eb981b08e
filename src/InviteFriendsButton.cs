/*
 * Picks the invite flow from the current server login type: guests get the social network
 * selection popup, Vkontakte users the in-game invite popup, and Facebook users the social
 * service's own invite.
 */
using System;
using Server;
using UI.Popup;
using Utils.SocialService;
using UnityEngine;
using Zenject;

public class InviteFriendsButton : MonoBehaviour
{
    [Inject] private readonly SocialManager _socialManager;
    [Inject] private readonly PopupManager _popupManager;

    public void InviteFBFriends()
    {
        switch (BehaviourSingleton<ServerManager>.Instance.GetLoginType())
        {
            case LoginType.Guest:
                _popupManager.ShowSocialNetworkSelectPopup();
                break;
            case LoginType.Vkontakte:
                // A Vkontakte or Facebook login without a logged-in social service throws instead
                // of inviting; other login types do nothing.
                if (!_socialManager.SocialService.IsLoggedIn)
                {
                    throw new Exception("Trying to invite friends on not logged in vk");
                }
                _popupManager.ShowInviteFriendsPopup();
                break;
            case LoginType.Facebook:
                if (!_socialManager.SocialService.IsLoggedIn)
                {
                    throw new Exception("Trying to invite friends on not logged in fb");
                }
                _socialManager.SocialService.InviteFriends();
                break;
        }
    }
}
