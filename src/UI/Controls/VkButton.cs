/*
 * Social login button for VK: SocialLogin calls ServerManager.VkLogin, and the type and name
 * overrides report Vkontakte and VK to the base class.
 */
namespace UI.Controls
{
    public class VkButton : AbstractSocialLoginButton
    {
        protected override void SocialLogin()
        {
            ServerManager.VkLogin();
        }

        protected override Server.LoginType Type => Server.LoginType.Vkontakte;
        protected override string TypeName => "VK";
    }
}
