namespace Server
{
    /// <summary>
    /// Conflict resolve codes the login conflict popup passes to ServerManager.Login(int): Manual
    /// keeps the game service account, Social keeps the device or social one.
    /// </summary>
    public static class LoginConflictResolve
    {
        public const int Manual = AuthResult.GameServiceAccountResolveCode;
        public const int Social = AuthResult.DeviceOrSocialResolveCode;
    }
}
