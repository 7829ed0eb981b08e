// Stand-in for the Facebook SDK (Facebook.Unity): local sign-in with a token made here, Graph answers the friends of the setting StandInIds.FriendIds, no app link unless a test sets one.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIns;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate();

    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface IAppLinkResult : IResult
    {
        string Url { get; }
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }
    }

    internal class FacebookResult : IAppLinkResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; } = string.Empty;
        public bool Cancelled { get; set; }
        public string Url { get; set; }

        public override string ToString() => $"FacebookResult(error: {Error ?? "none"}, cancelled: {Cancelled}, url: {Url ?? "none"})";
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

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse)
        {
            SdkLoop.Post(() =>
            {
                IsInitialized = true;
                UnityEngine.Debug.Log("[FB stand-in] initialized");
                onInitComplete?.Invoke();
            });
        }

        /// <summary>
        /// Does nothing in this stub, unlike the real SDK, which logs an app activation event for
        /// Facebook analytics.
        /// </summary>
        public static void ActivateApp()
        {
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// The permissions are ignored, and no login dialog is shown. Once Init has run, the call
        /// always succeeds with a fresh token. The real SDK asks the user to grant these
        /// permissions, and the user can cancel.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<IResult> callback)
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
                    AccessToken.CurrentAccessToken = NewToken(StandInIds.Persistent(UserIdKey, r => "10" + r.Next(100000000, 999999999) + r.Next(10000, 99999)));
                    UnityEngine.Debug.Log("[FB stand-in] logged in as " + AccessToken.CurrentAccessToken.UserId);
                }
                callback?.Invoke(result);
            });
        }

        /// <summary>
        /// The HTTP method is ignored. Any query that does not start with "/me/friends" gets an
        /// empty data list, and only ids and generated names are returned. The real Graph API
        /// answers whatever the query asks for.
        /// </summary>
        public static void API(string query, HttpMethod method, Action<IResult> callback)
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
                }
                callback?.Invoke(result);
            });
        }

        // The invite and share dialogs are recorded and answered as cancelled: no user is there to pick friends or post.
        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters,
            IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, Action<IResult> callback)
        {
            UnityEngine.Debug.Log($"[FB stand-in] app request: {title}");
            StandInDialogs.Add($"AppRequest \"{title}\" \"{message}\" filters {string.Join(",", filters ?? Array.Empty<object>())}");
            SdkLoop.Post(() => callback?.Invoke(new FacebookResult { Cancelled = true }));
        }

        public static void FeedShare(string toId, Uri link, string linkName, string linkCaption,
            string linkDescription, Uri picture, string mediaSource, Action<IResult> callback)
        {
            UnityEngine.Debug.Log($"[FB stand-in] feed share: {linkName} {link}");
            StandInDialogs.Add($"FeedShare \"{linkName}\" \"{linkCaption}\" {link} {picture}");
            SdkLoop.Post(() => callback?.Invoke(new FacebookResult { Cancelled = true }));
        }

        public static void GetAppLink(Action<IAppLinkResult> callback)
        {
            SdkLoop.Post(() => callback?.Invoke(new FacebookResult { Url = StandInAppLinkUrl }));
        }

        public static class Mobile
        {
            public static void RefreshCurrentAccessToken(Action<IResult> callback)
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
                        AccessToken.CurrentAccessToken = NewToken(current.UserId);
                    }
                    callback?.Invoke(result);
                });
            }
        }

        private static AccessToken NewToken(string userId)
        {
            // The token ends with ".<user id>", so the server stand-in can tell whose token it is, as the real server asks Facebook.
            return new AccessToken("EAA" + Guid.NewGuid().ToString("N") + "." + userId, userId);
        }
    }
}
