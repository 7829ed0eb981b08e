// Stand-in for the Facebook SDK (Facebook.Unity): local sign-in with a token made here, Graph answers the friends of the setting StandInIds.FriendIds, no app link unless a test sets one.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIns;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IAccessTokenRefreshResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
        IEnumerable<string> To { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public interface IAppLinkResult : IResult
    {
        string Url { get; }
        string TargetUrl { get; }
        string Ref { get; }
        IDictionary<string, object> Extras { get; }
    }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = new List<string>(permissions ?? Array.Empty<string>());
            LastRefresh = DateTime.UtcNow;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }
        public DateTime ExpirationTime { get; }
        public IEnumerable<string> Permissions { get; }
        public DateTime? LastRefresh { get; }

        public override string ToString() => $"AccessToken(user {UserId}, expires {ExpirationTime:u})";
    }

    internal class FacebookResult : ILoginResult, IAccessTokenRefreshResult, IGraphResult, IAppRequestResult, IShareResult, IAppLinkResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; } = string.Empty;
        public bool Cancelled { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public AccessToken AccessToken { get; set; }
        public IList<object> ResultList { get; set; } = new List<object>();
        public string RequestID { get; set; }
        public IEnumerable<string> To { get; set; } = Array.Empty<string>();
        public string PostId { get; set; }
        public string Url { get; set; }
        public string TargetUrl { get; set; }
        public string Ref { get; set; }
        public IDictionary<string, object> Extras { get; set; } = new Dictionary<string, object>();

        public override string ToString() => $"FacebookResult(error: {Error ?? "none"}, cancelled: {Cancelled}, raw: {RawResult}, url: {Url ?? "none"})";
    }

    public static class FB
    {
        private const string UserIdKey = "StandIn.Facebook.UserId";

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        // Test hook: the deep link GetAppLink reports (none by default).
        public static string StandInAppLinkUrl { get; set; }

        // Test hook: the dialogs opened (invites and shares), one line each.
        public static List<string> StandInDialogs { get; } = new List<string>();

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            SdkLoop.Post(() =>
            {
                IsInitialized = true;
                UnityEngine.Debug.Log("[FB stand-in] initialized");
                onInitComplete?.Invoke();
            });
        }

        public static void ActivateApp()
        {
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            SdkLoop.Post(() =>
            {
                var result = new FacebookResult();
                if (!IsInitialized)
                {
                    result.Error = "Facebook SDK is not initialized";
                }
                else
                {
                    AccessToken.CurrentAccessToken = NewToken(StandInIds.Persistent(UserIdKey, r => "10" + r.Next(100000000, 999999999) + r.Next(10000, 99999)), permissions);
                    result.AccessToken = AccessToken.CurrentAccessToken;
                    UnityEngine.Debug.Log("[FB stand-in] logged in as " + result.AccessToken.UserId);
                    result.RawResult = $"{{\"user_id\":\"{result.AccessToken.UserId}\",\"access_token\":\"{result.AccessToken.TokenString}\"}}";
                    result.ResultDictionary["user_id"] = result.AccessToken.UserId;
                    result.ResultDictionary["access_token"] = result.AccessToken.TokenString;
                }
                callback?.Invoke(result);
            });
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            SdkLoop.Post(() =>
            {
                var result = new FacebookResult();
                if (!IsLoggedIn)
                {
                    result.Error = "An active access token must be used to query information about the current user.";
                }
                else
                {
                    var friends = query.StartsWith("/me/friends", StringComparison.Ordinal) ? StandInIds.FriendIds : new List<string>();
                    result.RawResult = "{\"data\":[" + string.Join(",", friends.Select(id => $"{{\"id\":\"{id}\",\"name\":\"Friend {id}\"}}")) + "]}";
                    result.ResultDictionary["data"] = friends.Select(id => (object)new Dictionary<string, object> { ["id"] = id }).ToList();
                }
                callback?.Invoke(result);
            });
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            UnityEngine.Debug.Log($"[FB stand-in] app request: {title}");
            StandInDialogs.Add($"AppRequest \"{title}\" \"{message}\" filters {string.Join(",", filters ?? Array.Empty<object>())}");
            SdkLoop.Post(() =>
            {
                var result = new FacebookResult();
                if (!IsLoggedIn)
                {
                    result.Error = "Not logged in";
                }
                else
                {
                    result.Cancelled = true;
                    result.RawResult = "{\"cancelled\":true}";
                }
                callback?.Invoke(result);
            });
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "",
            string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            UnityEngine.Debug.Log($"[FB stand-in] feed share: {linkName} {link}");
            StandInDialogs.Add($"FeedShare \"{linkName}\" \"{linkCaption}\" {link} {picture}");
            SdkLoop.Post(() =>
            {
                var result = new FacebookResult { Cancelled = true, RawResult = "{\"cancelled\":true}" };
                callback?.Invoke(result);
            });
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            SdkLoop.Post(() =>
            {
                var url = StandInAppLinkUrl;
                var result = new FacebookResult { Url = url, TargetUrl = url, RawResult = url == null ? "{}" : $"{{\"url\":\"{url}\"}}" };
                callback?.Invoke(result);
            });
        }

        public static class Mobile
        {
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
            {
                SdkLoop.Post(() =>
                {
                    var result = new FacebookResult();
                    var current = AccessToken.CurrentAccessToken;
                    if (current == null)
                    {
                        result.Error = "No current access token";
                    }
                    else
                    {
                        AccessToken.CurrentAccessToken = NewToken(current.UserId, current.Permissions);
                        result.AccessToken = AccessToken.CurrentAccessToken;
                    }
                    callback?.Invoke(result);
                });
            }
        }

        private static AccessToken NewToken(string userId, IEnumerable<string> permissions)
        {
            // The token ends with ".<user id>", so the server stand-in can tell whose token it is, as the real server asks Facebook.
            return new AccessToken("EAA" + Guid.NewGuid().ToString("N") + "." + userId, userId, DateTime.UtcNow.AddDays(60), permissions);
        }
    }
}
