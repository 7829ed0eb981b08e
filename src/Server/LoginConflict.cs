namespace Server
{
    /// <summary>
    /// Names of the AuthResult conflict codes as the login conflict popup reads them.
    /// </summary>
    public static class LoginConflict
    {
        public const int GameServiceConflictWithGuest = AuthResult.DeviceAndGameServiceConflict;
        public const int IncorrectGameServiceForSocial = AuthResult.SocialAndGameServiceConflict;
        public const int GuestConflictWithGameService = AuthResult.PlayerIdAndGameServiceConflict;
        public const int GuestConflictWithSocial = AuthResult.SocialAndPlayerIdConflict;
    }
}
