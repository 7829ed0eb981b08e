/*
 * Abstracts a social network login for the two networks listed, with None as the zero value.
 * Token, user id and the in-progress flags give the current session state, so callers can check
 * them before starting another login or logout. Init takes a completion callback, and login
 * reports success, error and cancel through separate callbacks.
 */
using System;
using System.Collections.Generic;

namespace Utils.SocialService
{
	public enum SocialServicePlatform
	{
		None,
		Vkontakte,
		Facebook
	}
	public interface ISocialService
	{
		SocialServicePlatform Platform { get; }

		string Token { get; }

		string UserId { get; }

		bool IsLoggedIn { get; }

		bool IsInitialized { get; }

		bool IsLoginInProgress { get; }

		bool IsLogoutInProgress { get; }

		void ResetToken();

		/// <summary>
		/// Success, cancel and error each get their own callback, so exactly which outcome occurred
		/// is told by which one is invoked.
		/// </summary>
		void RefreshCurrentAccessToken(Action onSuccess, Action onCanceled, Action onError);

		void Init(Action onComplete);

		void ActivateApp();

		void Login(Action onLoginCallback, Action onErrorOccured, Action onLoginCanceled);

		void Logout(Action onComplete);

		void GetFriends(Action<List<string>> onComplete);

		/// <summary>
		/// The completion callback is optional and defaults to null.
		/// </summary>
		void InviteFriends(Action onComplete = null);

		void InviteFriend(string id, Action onComplete = null);

		void Share(string caption, string spriteUrl, string linkName);
	}
}
