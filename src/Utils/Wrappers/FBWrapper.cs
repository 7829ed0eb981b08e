/*
 * Implements the social service on the Facebook SDK: initialization, login and logout, token
 * refresh, friend list, app invites and feed sharing. Init queues its completion behind a single
 * FB.Init, so every caller waiting during initialization is answered by OnInitComplete, and then
 * waits one more second before reporting. Login and logout keep IsLoginInProgress and
 * IsLogoutInProgress set until the SDK reports back. Login results are also broadcast as
 * SocialLoginEvent. Logout checks each frame until the SDK no longer reports a session, and only
 * then calls back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.calroRix.VkUnityPlugin;
using Data;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using Serializer;
using Utils.Localization;
using Utils.SocialService;
using Zenject;
using UnityEngine;

namespace Utils.Wrappers
{
    public class FBWrapper : MonoBehaviour, ISocialService
    {
        private const string ShareFbUrl = "http://game-site.example/";
        
        /// <summary>
        /// Read permissions requested at each interactive login.
        /// </summary>
        private readonly List<string> _fbPermissions = new List<string> { "public_profile", "user_friends", "email" };
        /// <summary>
        /// Completion delegates from InitInternal calls made before FB.Init finishes; emptied by
        /// OnInitComplete.
        /// </summary>
        private readonly List<InitDelegate> _onInitCompleteDelegates = new List<InitDelegate>();

        public SocialServicePlatform Platform => SocialServicePlatform.Facebook;

        public string Token => AccessToken.CurrentAccessToken.TokenString;
        public string UserId => AccessToken.CurrentAccessToken.UserId;

        public bool IsInitialized => FB.IsInitialized;
        public bool IsLoginInProgress { get; private set; }
        public bool IsLogoutInProgress { get; private set; }
        public bool IsLoggedIn => FB.IsLoggedIn;

        private bool InitializeStarted { get; set; }

        [Inject] private readonly Localizer _localizer;

        /// <summary>
        /// When already initialized the callback runs at once with no delay; otherwise it runs one
        /// second after the SDK finishes initializing.
        /// </summary>
        public void Init(Action onComplete)
        {
            if (!IsInitialized)
            {
                InitInternal(() =>
                {
                    InitHacks(onComplete);
                });
                return;
            }
            
            onComplete?.Invoke();
        }

        private void InitHacks(Action onComplete = null)
        {
            StartCoroutine(DelayedFBInit(onComplete));
        }

        private IEnumerator DelayedFBInit(Action onComplete = null)
        {
            // WaitForSeconds uses scaled time, so this wait stretches with Time.timeScale.
            yield return new WaitForSeconds(1f);
            onComplete?.Invoke();
        }

        public void InitInternal(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null,
            string authResponse = null)
        {
            if (IsInitialized)
            {
                onInitComplete?.Invoke();
                return;
            }

            // Queued even when initialization is already under way, so a second caller is still
            // answered when the first FB.Init completes.
            _onInitCompleteDelegates.Add(onInitComplete);

            // Only the first call starts FB.Init; the flag is cleared again in OnInitComplete.
            if (InitializeStarted)
                return;

            FB.Init(OnInitComplete, onHideUnity, authResponse);
            InitializeStarted = true;
        }

        public void ActivateApp()
        {
            FB.ActivateApp();
        }

        public void Login(Action onLoginCallback, Action onErrorOccured, Action onLoginCanceled)
        {
            IsLoginInProgress = true;

            // An existing session counts as success with no login UI, and sends the same event and
            // app activation as a fresh login.
            if (FB.IsLoggedIn)
            {
                DebugWrapper.Log("permissions ok, continue!");
                EventManager.Send(new SocialLoginEvent {Success = true});
                ActivateApp();
                IsLoginInProgress = false;
                onLoginCallback.Invoke();
            }
            else
            {
                // Any existing session state is dropped before asking for permissions, so
                // LoginCallback judges only the fresh request.
                FB.LogOut();
                DebugWrapper.Log("request permissions");
                FB.LogInWithReadPermissions(_fbPermissions, result => LoginCallback(result, onLoginCallback, onErrorOccured, onLoginCanceled));
            } 
        }

        public void Logout(Action onComplete)
        {
            IsLogoutInProgress = true;
            
            // Achievements are cleared before logging out, whether or not a session existed.
            Achievements.Instance.Clear();

            if (FB.IsLoggedIn)
                FB.LogOut();
            
            StartCoroutine(ContinueSocialNetworkLogout(onComplete));
        }

        public void ResetToken()
        {
            throw new NotImplementedException();
        }

        public void RefreshCurrentAccessToken(Action onSuccess, Action onCanceled, Action onError) 
        {
            FB.Mobile.RefreshCurrentAccessToken(callback =>
            {
                // Cancellation is checked before the error text, so a cancelled refresh reports
                // only onCanceled.
                if (callback.Cancelled) 
                {
                    onCanceled.Invoke();
                    return;
                }
            
                if (!string.IsNullOrEmpty(callback.Error))
                {
                    onError.Invoke();
                    return;
                }
            
                onSuccess.Invoke();
            });
        }

        public void GetFriends(Action<List<string>> onComplete)
        {
            FB.API("/me/friends?fields=name,id", HttpMethod.GET, result =>
            {
                // On an error only a log line is written and onComplete is not called.
                if (result.Error != null)
                {
                    DebugWrapper.Log("error " + result.Error);
                    return;
                }

                DebugWrapper.Log("fb result: " + result.RawResult);

                var dict = CustomSerializer.Deserialize<Dictionary<string, object>>(result.RawResult);
                // The response holds a "data" array of friend objects; only each "id" is kept, in
                // response order.
                var friends = ((JArray) dict["data"]).ToObject<List<Dictionary<string, string>>>();

                var idList = new List<string>();
            
                foreach (var friend in friends)
                {
                    idList.Add(friend["id"]);
                }

                onComplete.Invoke(idList);
            });
        }

        public void InviteFriends(Action onComplete = null)
        {
            // Does nothing without a login, and onComplete is not called then.
            if (!FB.IsLoggedIn)
                return;

            // Limits the request dialog to friends who do not use the app yet.
            var filters = new List<object> { "app_non_users" };

            FB.AppRequest(
                _localizer.Convert("%FB_INVITE_MESSAGE%"),
                null,
                filters,
                null,
                0,
                string.Empty,
                _localizer.Convert("%FB_INVITE_TITLE%"),
                (result) => InviteCallback(result, onComplete));
        }

        public void InviteFriend(string id, Action onComplete = null)
        {
            throw new NotImplementedException();
        }

        public void Share(string caption, string spriteUrl, string linkName)
        {
            if (!FB.IsLoggedIn)
            {
                return;
            }

            var name = "";
            // The Uri constructor throws for a null or malformed spriteUrl, before any share is
            // attempted.
            var pictureUri = new Uri(spriteUrl);

            // The link always points to ShareFbUrl; the name and description are empty.
            FB.FeedShare(name, new Uri(ShareFbUrl), linkName, caption, "", 
                pictureUri, "", null);
        }

        private void InviteCallback(IResult result, Action onComplete)
        {
            // The result is not inspected, so onComplete runs for success, cancel and error alike.
            DebugWrapper.Log("invite callback yay");
            onComplete?.Invoke();
        }

        private IEnumerator ContinueSocialNetworkLogout(Action onComplete)
        {
            while (FB.IsLoggedIn)
            {
                yield return null;
            }

            IsLogoutInProgress = false;
            onComplete.Invoke();
        }

        private void LoginCallback(IResult result, Action onLoginCallback, Action onErrorOccured, Action onLoginCanceled)
        {
            // Outcome order is an SDK error first, then no session (taken as a cancel), otherwise
            // success; each branch clears IsLoginInProgress before its callback.
            if (result.Error != null)
            {
                DebugWrapper.Log("Error: " + result.Error);
                IsLoginInProgress = false;
                EventManager.Send(new SocialLoginEvent {Success = false});
                onErrorOccured.Invoke();
            }
            else if (!FB.IsLoggedIn)
            {
                DebugWrapper.Log("Player cancelled login");
                IsLoginInProgress = false;
                EventManager.Send(new SocialLoginEvent { Success = false, Canceled = true});
                onLoginCanceled.Invoke();                
            }
            else
            {
                IsLoginInProgress = false;
                DebugWrapper.Log("Logged in with facebook");
                EventManager.Send(new SocialLoginEvent {Success = true});
                onLoginCallback.Invoke();
            }
        }

        private void OnInitComplete()
        {
            // Runs every queued delegate in the order they were added, then empties the queue.
            InitializeStarted = false;
            foreach (var initDelegate in _onInitCompleteDelegates)
            {
                initDelegate.Invoke();
            }
            _onInitCompleteDelegates.Clear();
        }
    }
}
