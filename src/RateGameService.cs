/*
 * Decides when to ask the player to rate the game and opens the platform's store page. The
 * decision uses one PlayerPrefs key, which holds either the level at which the prompt was set
 * aside or 0, meaning never ask again.
 */
using Data;
using UI.Popup;
using UnityEngine;

public class RateGameService
{
	/// <summary>
	/// Returns 0 when the key is missing, so a missing key reads the same as "never ask".
	/// RateMeIsNoNeedAnymore tells the two apart with HasKey.
	/// </summary>
	private int LastReachedLevelOnSetAside
	{
		get
		{
			if (!PlayerPrefs.HasKey("LastReachedLevelOnSetAside"))
			{
				return 0;
			}
			return PlayerPrefs.GetInt("LastReachedLevelOnSetAside");
		}
	}

	private bool RateMeIsNoNeedAnymore
	{
		get
		{
			if (PlayerPrefs.HasKey("LastReachedLevelOnSetAside"))
			{
				return PlayerPrefs.GetInt("LastReachedLevelOnSetAside") == 0;
			}
			return false;
		}
	}

	private readonly PlayerData _playerData;

	private readonly PopupManager _popupManager;

	private readonly Settings _settings;

	public RateGameService(PlayerData playerData, PopupManager popupManager, Settings settings)
	{
		_playerData = playerData;
		_popupManager = popupManager;
		_settings = settings;
	}

	public bool IsRateGameNeeded()
	{
		if (RateMeIsNoNeedAnymore)
		{
			return false;
		}
		// Passing the conversion filters or being premium is enough to continue.
		if (!_settings.RateGameConversionFilters.Check(_playerData.ConversionData) && !_playerData.IsPremium)
		{
			return false;
		}
		int playerLevel = _playerData.PlayerLevel;
		int levelsAfterStage2 = playerLevel - _settings.RateGamePlayerLevelStage2;
		if (playerLevel == LastReachedLevelOnSetAside)
		{
			return false;
		}
		// Asks at the stage 1 and stage 2 levels, then every RateGamePerPlayerLevelAfterStage2
		// levels above stage 2. Example: stage 2 at level 10 with a step of 5 → levels 15 and 20
		// ask, level 12 does not.
		if (playerLevel != _settings.RateGamePlayerLevelStage1 && playerLevel != _settings.RateGamePlayerLevelStage2)
		{
			if (playerLevel > _settings.RateGamePlayerLevelStage2)
			{
				return levelsAfterStage2 % _settings.RateGamePerPlayerLevelAfterStage2 == 0;
			}
			return false;
		}
		return true;
	}

	public void OpenRateUrl()
	{
		string url = string.Empty;
		switch (Application.platform)
		{
		// The Windows editor uses the Google Play link. Unlisted platforms get an empty URL, so
		// nothing opens.
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.Android:
			url = _settings.googlePlayRateURL;
			break;
		case RuntimePlatform.IPhonePlayer:
			url = _settings.appStoreRateURL;
			break;
		}
		if (!string.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
		}
	}

	public void SetRateGameIsNoNeedAnymore()
	{
		PlayerPrefs.SetInt("LastReachedLevelOnSetAside", 0);
	}

	public void SetRateGameIsSetAside()
	{
		PlayerPrefs.SetInt("LastReachedLevelOnSetAside", _playerData.PlayerLevel);
	}

	public void ShowRateGamePopup()
	{
		_popupManager.ShowRateGamePopup();
	}
}
