// Stand-in for the engine's UnityEngine.Social and UnityEngine.SocialPlatforms (the active games-service platform and its local user).
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
        string userName { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    // The platform in use until a games-service plug-in activates its own: nobody is signed in.
    internal class LocalSocialPlatform : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser => this;
        public string id => string.Empty;
        public string userName => string.Empty;
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static ISocialPlatform _active;

        internal static ISocialPlatform Active
        {
            get => _active ??= new LocalSocialPlatform();
            set => _active = value;
        }

        public static ILocalUser localUser => Active.localUser;
    }
}
