// Stand-in for the VK plug-in's own types (VkApi, VKToken, VKRequest, VKList, Error, GlobalErrorHandler): local sign-in with a token made here, API calls answer the friends of the setting StandInIds.FriendIds (named "Friend <id>").
using System;
using System.Collections.Generic;
using StandIns;
using UnityEngine;

namespace com.calroRix.VkUnityPlugin
{
    public class Error
    {
        public int error_code;
        public string error_msg;
        public string fullJson;
    }

    public class VKToken
    {
        public string access_token;
        public string user_id;

        public static void ResetToken()
        {
            VkApi.CurrentToken = new VKToken();
        }
    }

    public class VKRequest
    {
        public string url;
        public int attempt;
        public Action<VKRequest> CallBackFunction;
        public string response;
        public Error error;
    }

    public class VKList<T>
    {
        public List<T> items = new List<T>();
    }

    public class GlobalErrorHandler : MonoBehaviour
    {
    }

    public class VkApi : MonoBehaviour
    {
        private const string UserIdKey = "StandIn.Vk.UserId";

        public static VkApi VkApiInstance { get; private set; }
        public static VKToken CurrentToken { get; internal set; } = new VKToken();

        // Test hook: the API methods called, with their parameters.
        public static List<string> StandInCalls { get; } = new List<string>();

        public event Action LoggedIn;
        public event EventHandler<Error> AccessDenied;

        public bool IsUserLoggedIn => !string.IsNullOrEmpty(CurrentToken.access_token);

        private void Awake()
        {
            VkApiInstance = this;
        }

        public void Login()
        {
            SdkLoop.Post(() =>
            {
                // The token ends with ".<user id>", so the server stand-in can tell whose token it is.
                var userId = StandInIds.Persistent(UserIdKey, r => r.Next(1000000, 999999999).ToString());
                CurrentToken = new VKToken
                {
                    access_token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N") + "." + userId,
                    user_id = userId
                };
                Debug.Log("[VK stand-in] logged in as " + CurrentToken.user_id);
                LoggedIn?.Invoke();
            });
        }

        public void Logout()
        {
            VKToken.ResetToken();
        }

        public void Call(VKRequest request)
        {
            SdkLoop.Post(() =>
            {
                if (!IsUserLoggedIn)
                {
                    const string json = "{\"error\":{\"error_code\":5,\"error_msg\":\"User authorization failed\"}}";
                    request.error = new Error { error_code = 5, error_msg = "User authorization failed", fullJson = json };
                }
                else
                {
                    request.error = null;
                    StandInCalls.Add(request.url);
                    Debug.Log("[VK stand-in] call " + request.url);
                    // VK's friends.get lists friend ids as numbers; this stub gives them as quoted
                    // JSON strings.
                    var items = request.url.StartsWith("friends.get", StringComparison.Ordinal) ? StandInIds.FriendIds.ConvertAll(id => $"\"{id}\"")
                        : request.url.StartsWith("apps.getFriendsList", StringComparison.Ordinal) ? StandInIds.FriendIds.ConvertAll(id => $"{{\"id\":\"{id}\",\"first_name\":\"Friend\",\"last_name\":\"{id}\"}}")
                        : new List<string>();
                    request.response = $"{{\"response\":{{\"items\":[{string.Join(",", items)}]}}}}";
                }
                request.CallBackFunction?.Invoke(request);
            });
        }
    }
}
