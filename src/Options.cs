/*
 * Drives an options screen. It mirrors the stored sound and recording settings into toggles, shows
 * the games-service and social-network login state as localized labels and sprites, and passes
 * button presses on to the audio, replay, popup, server and games-service objects. The
 * social-login and games-service listeners stay attached for the object's whole life, from Awake
 * to OnDestroy, while the locale listener runs only while the screen is enabled. The locale active
 * on enable is remembered, so closing the screen after a language switch reloads the player menu
 * scene. Games-service login has two steps: the service logs in first, then a coroutine waits for
 * its logged-in state before logging into the game server.
 */
using System;
using System.Collections;
using Data;
using JetBrains.Annotations;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Zenject;
using Utils.GamesService;
using Leagues;
using UI;
using Utils.ReplayRecord;
using Audio;

public class Options : MonoBehaviour
{
	[Serializable]
	private class OptionsLocales
	{
		public string connectId = "%CONNECT%";

		public string connectedId = "%CONNECTED%";
	}

	/// <summary>
	/// Set to true in OnEnable and to false in OnDisable. Being static, it is shared by all
	/// instances.
	/// </summary>
	public static bool IsOptionsEnabled { get; private set; }

	[SerializeField]
	private Toggle m_soundToggle;

	[SerializeField]
	private Toggle m_recordingToggle;

	[SerializeField]
	private Credits m_creditsPopup;

	[SerializeField]
	private Text _socialNetworkLabel;

	[SerializeField]
	private Image _socialNetworkImage;

	[SerializeField]
	private GameObject _gameServiceControlRoot;

	[SerializeField]
	private Button _restorePurchasesButton;

	[SerializeField]
	private Sprite _logoutState;

	[SerializeField]
	private Sprite _loginVkState;

	[SerializeField]
	private Sprite _loginFacebookState;

	[SerializeField]
	private Text m_gamesServiceLabel;

	[SerializeField]
	private Image m_gamesServiceLogo;

	[SerializeField]
	private Sprite[] m_gamesServiceLogos;

	[SerializeField]
	private Text m_languagesIdLabel;

	[SerializeField]
	private OptionsLocales locales;

	[Inject]
	private PopupManager _popupManager;

	[Inject]
	private ServerManager _serverManager;

	[Inject]
	private Settings _settings;

	[Inject]
	private Localizer _localizer;

	[Inject]
	private GamesServiceManager _gamesServiceManager;

	[Inject]
	private Biller _biller;

	/// <summary>
	/// Locale that was active when the screen was enabled. OnDisable compares it with the current
	/// locale to detect a language switch.
	/// </summary>
	private string _lastLocale;

	private void Awake()
	{
		EventManager.Attach<SocialLoginEvent>(OnSocialLogin);
		_gamesServiceManager.IsLoggedInStateChanged += OnIsLoggedInStateChanged;
	}

	private void OnDestroy()
	{
		EventManager.Detach<SocialLoginEvent>(OnSocialLogin);
		_gamesServiceManager.IsLoggedInStateChanged -= OnIsLoggedInStateChanged;
	}

	private void OnEnable()
	{
		_lastLocale = _localizer.GetActiveLocale();
		m_soundToggle.isOn = Settings.SoundEnabled;
		m_recordingToggle.isOn = Settings.RecordingEnabled;
		// The platform enum value is used directly as an index, so m_gamesServiceLogos needs one
		// sprite per platform value, in enum order.
		m_gamesServiceLogo.sprite = m_gamesServiceLogos[(int)_gamesServiceManager.Platform];
		UpdateLocales();
		RefreshSocialNetwork();
		EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocaleUpdated);
		IsOptionsEnabled = true;
	}

	private void OnDisable()
	{
		// Writes the preferences changed by the toggles to disk on close. OnApplicationPause does
		// the same if the app is suspended while the screen is open.
		PlayerPrefs.Save();
		EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocaleUpdated);
		IsOptionsEnabled = false;
		// If the locale is the same as when the screen opened, the method returns early and the
		// scene is left alone. Otherwise the player menu is reloaded.
		if (_lastLocale == _localizer.GetActiveLocale())
		{
			return;
		}
		BehaviourSingleton<Doors>.Instance.CloseAndChangeScene(SceneName.PlayerMenu);
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		PlayerPrefs.Save();
	}

	private void OnLocaleUpdated(Localizer.LocalizeTextsEvent e)
	{
		UpdateLocales();
		RefreshSocialNetwork();
	}

	private void UpdateLocales()
	{
		UpdateConnectionState();
		m_languagesIdLabel.text = _localizer.GetActiveLocale().ToUpper();
	}

	private void UpdateConnectionState()
	{
		// Uses the "connected" key when the games service reports a login and the "connect" key
		// otherwise, then localizes it.
		string id = ((!_gamesServiceManager.IsLoggedIn()) ? locales.connectId : locales.connectedId);
		m_gamesServiceLabel.text = _localizer.Convert(id);
	}

	private void OnIsLoggedInStateChanged(bool success)
	{
		UpdateConnectionState();
	}

	private void RefreshSocialNetwork()
	{
		// Facebook and Vkontakte each get their own sprite and the connected label. Any other
		// login type is shown as logged out.
		Server.LoginType loginType = _serverManager.GetLoginType();
		string id = locales.connectedId;
		switch (loginType)
		{
		case Server.LoginType.Facebook:
			_socialNetworkImage.sprite = _loginFacebookState;
			break;
		case Server.LoginType.Vkontakte:
			_socialNetworkImage.sprite = _loginVkState;
			break;
		default:
			_socialNetworkImage.sprite = _logoutState;
			id = locales.connectId;
			break;
		}
		_socialNetworkLabel.text = _localizer.Convert(id);
	}

	[UsedImplicitly]
	public void ToggleSound()
	{
		AudioManager instance = BehaviourSingleton<AudioManager>.Instance;
		// A single assignment expression stores the toggle value in Settings and passes the same
		// value to the audio manager.
		bool soundEnabled = (Settings.SoundEnabled = m_soundToggle.isOn);
		instance.SetSoundEnabled(soundEnabled);
	}

	[UsedImplicitly]
	public void ShowCredits()
	{
		_popupManager.CreatePopup(m_creditsPopup);
	}

	[UsedImplicitly]
	public void ToggleRecordingEnabled()
	{
		// Turning recording on shows a confirmation popup whose No callback switches the toggle
		// back off. The setting below is written right away from the toggle's current state,
		// without waiting for an answer.
		if (m_recordingToggle.isOn)
		{
			_popupManager.ShowYesNoPopup("", "%RECORD_ALARM%", "YES", "NO", null, delegate
			{
				m_recordingToggle.isOn = false;
			}, false, false);
		}
		Settings.RecordingEnabled = m_recordingToggle.isOn;
		ReplayRecordManager.Instance.SetEnabled(m_recordingToggle.isOn);
	}

	[UsedImplicitly]
	public void ConnectToSocialNetwork()
	{
		Server.LoginType loginType = _serverManager.GetLoginType();
		// When already logged in through a social network, logout needs two confirmations in a
		// row: YesCallbackSocialNetworkSelectPopup, then YesCallbackOnLogoutConfirm. Otherwise the
		// network picker opens.
		if (loginType == Server.LoginType.Facebook || loginType == Server.LoginType.Vkontakte)
		{
			_popupManager.ShowYesNoPopup("", "%SOCIAL_LOGOUT_TIP%", "%OK%", "%CANCEL%", YesCallbackSocialNetworkSelectPopup, NoCallbackSocialNetworkSelectPopup, true, false);
		}
		else
		{
			_popupManager.ShowSocialNetworkSelectPopup();
		}
	}

	private void NoCallbackSocialNetworkSelectPopup()
	{
	}

	private void YesCallbackSocialNetworkSelectPopup()
	{
		_popupManager.ShowYesNoPopup("", "%SOCIAL_LOGOUT_CONFIRM%", "%OK%", "%CANCEL%", YesCallbackOnLogoutConfirm, NoCallbackOnLogoutConfirm, true, false);
	}

	private void YesCallbackOnLogoutConfirm()
	{
		// The load popup is shown before logout, and the label is reset to "connect" at once
		// instead of waiting for a login event.
		_popupManager.ShowLoadPopup();
		_serverManager.SocialLogout();
		_socialNetworkLabel.text = _localizer.Convert(locales.connectId);
	}

	private void NoCallbackOnLogoutConfirm()
	{
	}

	private void OnSocialLogin(SocialLoginEvent e)
	{
		RefreshSocialNetwork();
		// On success the load popup is left up. Only a failed social login hides it here.
		if (!e.Success)
		{
			_popupManager.HideLoadPopup();
		}
	}

	[UsedImplicitly]
	public void ConnectToGamesService()
	{
		// Logout updates the label at once. If LogoutIsPossible returns true, a coroutine then
		// waits until the service reports logged out and logs into the game server again.
		if (_gamesServiceManager.IsLoggedIn())
		{
			_gamesServiceManager.Logout();
			UpdateConnectionState();
			if (_gamesServiceManager.LogoutIsPossible())
			{
				CoroutineRunner.Run(WaitForAndLogin(() => !_gamesServiceManager.IsLoggedIn()), "");
			}
		}
		else
		{
			_popupManager.ShowLoadPopup();
			_gamesServiceManager.Login(OnGamesServiceLogin);
		}
	}

	[UsedImplicitly]
	public void SwitchLanguage()
	{
		_localizer.SwitchLocale();
	}

	private void OnGamesServiceLogin(bool result)
	{
		if (!result)
		{
			_popupManager.HideLoadPopup();
		}
		else
		{
			// On success the server login is deferred until IsLoggedIn returns true. On failure
			// the load popup is simply hidden.
			CoroutineRunner.Run(WaitForAndLogin(_gamesServiceManager.IsLoggedIn), "WaitForAndLogin");
		}
	}

	/// <summary>
	/// Shows the load popup, waits until the predicate returns true (WaitUntil checks it once per
	/// frame), then starts the game-server login. It does not hide the popup itself.
	/// </summary>
	private IEnumerator WaitForAndLogin(Func<bool> predicate)
	{
		_popupManager.ShowLoadPopup();
		yield return new WaitUntil(predicate);
		_serverManager.Login();
	}
}
