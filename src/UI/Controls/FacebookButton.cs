/*
 * Social login button variant that calls ServerManager.FacebookLogin and reports its type as
 * Facebook with the name "FB".
 */
namespace UI.Controls
{
    public class FacebookButton : AbstractSocialLoginButton
    {
        protected override void SocialLogin()
        {
            ServerManager.FacebookLogin();
        }

        protected override Server.LoginType Type => Server.LoginType.Facebook;

        protected override string TypeName => "FB";
    }
}
