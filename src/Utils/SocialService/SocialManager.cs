/*
 * Holds the active social service and switches between the injected Facebook and VK wrappers,
 * logging out of the current service first when it is logged in. The callback runs right away if
 * the platform is unchanged or no logout is needed, and otherwise from the logout completion.
 */
using System;
using UnityEngine;
using Utils.Wrappers;
using Zenject;

namespace Utils.SocialService
{
    public class SocialManager
    {
        public SocialServicePlatform Platform { get; private set; }
        public ISocialService SocialService { get; private set; }

        [Inject] private FBWrapper _fbWrapper;
        [Inject] private VKWrapper _vkWrapper;
        

        public void SwitchPlatform(SocialServicePlatform platform, Action onSwitchCallback)
        {
            if (Platform == platform)
            {
                onSwitchCallback.Invoke();
                return;
            }
            
            if (SocialService != null && SocialService.IsLoggedIn)
            {
                // The switch happens inside the logout completion, so Platform and SocialService
                // still name the old service until logout finishes.
                SocialService.Logout(() =>
                {
                    SwitchPlatformInternal(platform, onSwitchCallback);
                });
            }
            else
            {
                SwitchPlatformInternal(platform, onSwitchCallback);
            }
        }

        private void SwitchPlatformInternal(SocialServicePlatform platform, Action onSwitchCallback)
        {
            // Platform is set first; a value with no case below updates Platform but leaves
            // SocialService as it was.
            Platform = platform;
            switch (platform)
            {
                case SocialServicePlatform.None:
                    SocialService = null;
                    break;
                case SocialServicePlatform.Vkontakte:
                    SocialService = _vkWrapper;
                    break;
                case SocialServicePlatform.Facebook:
                    SocialService = _fbWrapper;
                    break;
            }
            onSwitchCallback.Invoke();
        }
    }
}
