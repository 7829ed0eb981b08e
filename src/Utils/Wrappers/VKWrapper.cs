/*
 * Implements the social service on the VK plugin. Login stores its three callbacks and subscribes
 * to the plugin's LoggedIn and AccessDenied events; whichever fires first unsubscribes both and
 * answers through the stored callbacks. If the app resumes from pause during an unfinished login,
 * a 2-second real-time timer ends the login as cancelled unless a login event stops it first.
 * Friend queries and invites go through VKRequest calls whose callbacks parse the JSON response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.calroRix.VkUnityPlugin;
using Data;
using Serializer;
using Utils.Localization;
using Utils.SocialService;
using Zenject;
using Object = UnityEngine.Object;
using UnityEngine;

namespace Utils.Wrappers
{
	public class VKWrapper : MonoBehaviour, ISocialService
	{
		/// <summary>
		/// The attempt value given to friend-list requests.
		/// </summary>
		private const int VkAttemptsCount = 5;
        /// <summary>
        /// Seconds of unscaled time that DelayedHideLoadPopup waits before ending a login as
        /// cancelled.
        /// </summary>
        private const float DelayForReturnFromPauseOnLogin = 2f;

		private System.Action _onLoginCallback;
		private System.Action _onErrorOccured;
		private System.Action _onLoginCanceled;
		/// <summary>
		/// The running timer coroutine, kept so it can be stopped; null when none runs.
		/// </summary>
		private IEnumerator _delayOnPauseWhenSocialLoginEventIsMissing;
		
		public SocialServicePlatform Platform => SocialServicePlatform.Vkontakte;

		public string Token => VkApi.CurrentToken.access_token;
		public string UserId => VkApi.CurrentToken.user_id;

		public bool IsLoggedIn => VkApi.VkApiInstance.IsUserLoggedIn;
		/// <summary>
		/// VK needs no setup here, so Init calls back at once.
		/// </summary>
		public bool IsInitialized => true;
		public bool IsLoginInProgress { get; private set; }
		public bool IsLogoutInProgress { get; private set; }

		[Inject] readonly Localizer _localizer;

		public void ResetToken()
		{
			VKToken.ResetToken();
		}

		public void RefreshCurrentAccessToken(Action onSuccess, Action onCanceled, Action onError)
		{
			throw new NotImplementedException();
		}
		
		public void Init(Action onComplete)
		{
			onComplete.Invoke();
		}

		public void ActivateApp()
		{
		}

		public void Login(Action onLoginCallback, Action onErrorOccured, Action onLoginCanceled)
		{
			// Stops a timer left from an earlier attempt so it cannot cancel this one.
			SafeStopDelayedHideLoadPopup();
			
			IsLoginInProgress = true;
			
			// An existing session succeeds at once, and no SocialLoginEvent is sent from here.
			if (VkApi.VkApiInstance.IsUserLoggedIn)
			{
				IsLoginInProgress = false;
				onLoginCallback.Invoke();
				return;
			}

			// Kept in fields because the result arrives later through plugin events.
			_onLoginCallback = onLoginCallback;
			_onErrorOccured = onErrorOccured;
			_onLoginCanceled = onLoginCanceled;
			
			// Subscribed before calling Login, so the handlers are in place whenever the plugin
			// raises its events.
			AddVkEventsListeners();
			
			VkApi.VkApiInstance.Login();
		}

		public void Logout(Action onComplete)
		{
			IsLogoutInProgress = true;
			
			Achievements.Instance.Clear();
			
			if (VkApi.VkApiInstance.IsUserLoggedIn)
				VkApi.VkApiInstance.Logout();
			
			// Checks each frame until the plugin reports no session, then clears
			// IsLogoutInProgress and calls back.
			StartCoroutine(ContinueSocialNetworkLogout(onComplete));
		}

		public void GetFriends(Action<List<string>> onComplete)
		{
			var request = new VKRequest
			{
				attempt = VkAttemptsCount,
				url = "friends.get",
				CallBackFunction = vkRequest =>
				{
					// On error only a log line is written; onComplete is not called.
					if (vkRequest.error != null)
					{
						DebugWrapper.Log("error " + vkRequest.error.error_msg);
						return;
					}

					DebugWrapper.Log("vk result: " + vkRequest.response);

					// The payload sits under "response"; it is turned back into a JSON string and
					// parsed as a VKList, whose items become the result list.
					var dict = CustomSerializer.Deserialize<Dictionary<string, object>>(vkRequest.response);

					var resList = ((IEnumerable<string>)CustomSerializer.Deserialize<VKList<string>>(dict["response"].ToString()).items).ToList();
					
					onComplete.Invoke(resList);
				}
			};
			
			VkApi.VkApiInstance.Call(request);
		}

		/// <summary>
		/// Parses the same way as the other overload, but asks apps.getFriendsList for extended
		/// data, up to 5000 entries, and hands back the whole VKList.
		/// </summary>
		public void GetFriends(Action<VKList<FriendVKData>> onComplete)
		{
			var request = new VKRequest
			{
				attempt = VkAttemptsCount,
				url = "apps.getFriendsList?extended=1&count=5000",
				CallBackFunction = vkRequest =>
				{
					if (vkRequest.error != null)
					{
						DebugWrapper.Log("error " + vkRequest.error.error_msg);
						return;
					}

					DebugWrapper.Log("vk result: " + vkRequest.response);

					var dict = CustomSerializer.Deserialize<Dictionary<string, object>>(vkRequest.response);
					
					var resList = CustomSerializer.Deserialize<VKList<FriendVKData>>(dict["response"].ToString());
					
					onComplete.Invoke(resList);
				}
			};
			
			VkApi.VkApiInstance.Call(request);
		}

		public void InviteFriends(Action onComplete = null)
		{
			throw new NotImplementedException();
		}

		public void InviteFriend(string id, Action onComplete = null)
		{
			// The id and the localized text are escaped into the URL, and this
			// request sets no retry count.
			var request = new VKRequest
			{
				url = "apps.sendRequest?type=invite&user_id=" + Uri.EscapeDataString(id) + "&text=" + Uri.EscapeDataString(_localizer.Convert("%FB_INVITE_MESSAGE%")),
				CallBackFunction = vkRequest => { VkFriendCallback(vkRequest, onComplete); }
			};
			VkApi.VkApiInstance.Call(request);
		}

		public void Share(string caption, string spriteUrl, string linkName)
		{
			throw new NotImplementedException();
		}

		private void VkFriendCallback(VKRequest request, Action onComplete)
		{
			// Errors are only logged as a warning; onComplete runs in both cases.
			if (request.error is Error vk_error)
			{
				Debug.LogWarning("VkFriendInviteCallback " + vk_error.error_code + " " + vk_error.error_msg + ": " + vk_error.fullJson);
			}

			onComplete.Invoke();
		}

		private IEnumerator ContinueSocialNetworkLogout(Action onComplete)
		{
			while (VkApi.VkApiInstance.IsUserLoggedIn)
			{
				yield return null;
			}
			
			IsLogoutInProgress = false;
			
			onComplete.Invoke();
		}

		private void AddVkEventsListeners()
		{
			VkApi.VkApiInstance.LoggedIn += OnLoggedInVk;
			VkApi.VkApiInstance.AccessDenied += OnVkLoginAccessDenied;
		}

		private void RemoveVkEventsListeners()
		{
			VkApi.VkApiInstance.LoggedIn -= OnLoggedInVk;
			VkApi.VkApiInstance.AccessDenied -= OnVkLoginAccessDenied;
		}

		private void OnLoggedInVk()
		{
			// Both listeners are removed first, so each Login gets a single answer from these
			// handlers.
			RemoveVkEventsListeners();
			SafeStopDelayedHideLoadPopup();
			
			// A LoggedIn event without a session is treated as cancelled, and only that branch
			// sends a failed SocialLoginEvent.
			if (VkApi.VkApiInstance.IsUserLoggedIn)
			{
				IsLoginInProgress = false;
				_onLoginCallback.Invoke();
			}
			else
			{
				IsLoginInProgress = false;
				_onLoginCanceled.Invoke();
				EventManager.Send(new SocialLoginEvent {Success = false});
			}
		}

		private void OnVkLoginAccessDenied(object sender, Error error)
		{
			RemoveVkEventsListeners();

			IsLoginInProgress = false;
			
			// Also starts the timer, so 2 seconds after onErrorOccured a cancelled
			// SocialLoginEvent is sent unless a new Login stops it.
			SafeStartDelayedHideLoadPopup();
			
			_onErrorOccured.Invoke();
		}

		/// <summary>
		/// Intended for a return from pause during login. Unless the user is already logged in,
		/// this starts the timer.
		/// </summary>
		private void OnApplicationPause(bool paused)
		{
			if (paused || !IsLoginInProgress)
				return;
			
			if (VkApi.VkApiInstance.IsUserLoggedIn)
				return;
				
			SafeStartDelayedHideLoadPopup();
		}

		private void SafeStartDelayedHideLoadPopup()
		{
			// Stopping first keeps at most one timer running.
			SafeStopDelayedHideLoadPopup();

			_delayOnPauseWhenSocialLoginEventIsMissing = DelayedHideLoadPopup();
			StartCoroutine(_delayOnPauseWhenSocialLoginEventIsMissing);
		}

		private void SafeStopDelayedHideLoadPopup()
		{
			if (_delayOnPauseWhenSocialLoginEventIsMissing == null)
				return;
			
			StopCoroutine(_delayOnPauseWhenSocialLoginEventIsMissing);
			_delayOnPauseWhenSocialLoginEventIsMissing = null;
		}

		private IEnumerator DelayedHideLoadPopup()
		{
			yield return new WaitForSecondsRealtime(DelayForReturnFromPauseOnLogin);
			
			// Reached only if nothing stopped the timer; the field is cleared because the
			// coroutine is ending by itself.
			IsLoginInProgress = false;
			_delayOnPauseWhenSocialLoginEventIsMissing = null;

			EventManager.Send(new SocialLoginEvent {Success = false, Canceled = true});
		}
	}
}
