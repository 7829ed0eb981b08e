/*
 * Fills a player profile panel: name, title, character sprite, current league name, icon and
 * progress bar, plus a multi-line stats text built from localized labels. UpdateStats does all of
 * this and runs on each enable and on each locale-change event. The locale listener is attached
 * from Awake to OnDestroy. The league list from settings is scanned from its end, so it is
 * expected in ascending order of minimum rating.
 */
using System;
using Data;
using Leagues;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

public class ProfileFormExt : MonoBehaviour
{
	[Serializable]
	private class ProfileFormLocales
	{
		public string levelId = "%LEVEL%";

		public string experienceId = "%EXPERIENCE%";

		public string ratingId = "%RATING%";

		public string leagueId = "%LEAGUE%";

		public string victoriesId = "%VICTORIES%";

		public string defeatsId = "%DEFEATS%";

		public string techsUnlockedId = "%TECHS_UNLOCKED%";

		public string shipsDestroyedId = "%SHIPS_DESTROYED%";

		public string MaxLevelId = "%MAX_LEVEL%";
	}

	[SerializeField]
	private Text m_playerName;

	[SerializeField]
	private Text m_playerTitle;

	[SerializeField]
	private Image m_character;

	[SerializeField]
	private Sprite m_maleSprite;

	[SerializeField]
	private Sprite m_femaleSprite;

	[SerializeField]
	private Text m_text;

	[SerializeField]
	private Text m_leagueName;

	[SerializeField]
	private Image m_leagueProgress;

	[SerializeField]
	private Image m_leagueIcon;

	[SerializeField]
	private ProfileFormLocales locales;

	/// <summary>
	/// Format for one "label : value" line. profileDoubleStringFormat adds a "/ total" part and is
	/// used for experience.
	/// </summary>
	[SerializeField]
	private string profileStringFormat = "{0} : {1}\n";

	[SerializeField]
	private string profileDoubleStringFormat = "{0} : {1} / {2}\n";

	[Inject]
	private PlayerData _playerData;

	[Inject]
	private PlayerService _playerService;

	[Inject]
	private readonly Settings _settings;

	[Inject]
	private readonly LeagueService _leagueService;

	private void OnEnable()
	{
		UpdateStats();
	}

	private void Awake()
	{
		EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocaleChanged);
	}

	private void OnDestroy()
	{
		EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocaleChanged);
	}

	private void OnLocaleChanged(Localizer.LocalizeTextsEvent e)
	{
		UpdateStats();
	}

	private void UpdateStats()
	{
		m_playerTitle.text = _playerData.Title;
		m_playerName.text = _playerData.GetNicknameOrId();
		LeagueSettings nextLeague = null;
		LeagueSettings currentLeague = null;
		// Scans from the highest league down. The first league whose MinRating is at or below the
		// rating becomes current, and the league checked just before it becomes nextLeague.
		// Example: minimums 0, 100 and 300 with rating 150 → index 2 (300) is too high and becomes
		// next; index 1 (100) matches and becomes current.
		int currentLeagueIndex = -1;
		for (int index = _settings.LeagueConfig.Leagues.Count - 1; index >= 0; index--)
		{
			LeagueSettings league = _settings.LeagueConfig.Leagues[index];
			if (league.MinRating <= _playerData.Rating)
			{
				currentLeagueIndex = index;
				currentLeague = league;
				break;
			}
			nextLeague = league;
		}
		Localizer localizer = BehaviourSingleton<Localizer>.Instance;
		m_leagueName.text = localizer.Convert(currentLeague.NameKey);
		// A gender value of 0 keeps whatever sprite the image already has. Female selects the
		// female sprite, and any other value selects the male sprite.
		if (_playerData.Gender != 0)
		{
			m_character.sprite = GetProgressionSprite(_playerData.Gender);
			m_character.SetNativeSize();
		}
		// In the top league there is no next league, so the bar is set to empty.
		if (nextLeague == null)
		{
			m_leagueProgress.fillAmount = 0f;
		}
		else
		{
			// Fraction of the way from the current league's minimum to the next league's minimum.
			// Example: current 100, next 300, rating 150 → 50 / 200 = 0.25.
			float progress = (float)(_playerData.Rating - currentLeague.MinRating) / (nextLeague.MinRating - currentLeague.MinRating);
			m_leagueProgress.fillAmount = progress;
		}
		if (currentLeagueIndex != -1)
		{
			// The logo name is read from the Settings asset's leagueLogos at the same index as in
			// the league list, so the two lists must line up.
			m_leagueIcon.sprite = Resources.Load<Sprite>("LeagueLogos/" + CustomScriptableObject<Settings>.Instance.leagueLogos[currentLeagueIndex]);
		}
		long nextLevelExpRequirement = _playerService.NextLevelExpRequirement;
		// The league shown in the stats text comes from the league service, separately from the
		// league found by the loop above.
		LeagueSettings leagueForRating = _leagueService.GetLeagueForRating(_playerData.Rating);
		Achievements achievements = BehaviourSingleton<Achievements>.Instance;
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		stringBuilder.Append(string.Format(profileStringFormat, localizer.Convert(locales.levelId), _playerData.PlayerLevel));
		stringBuilder.Append(string.Format(profileStringFormat, localizer.Convert(locales.victoriesId), achievements.GetWins()));
		stringBuilder.Append(string.Format(profileStringFormat, localizer.Convert(locales.leagueId), localizer.Convert(leagueForRating.NameKey)));
		stringBuilder.Append(string.Format(profileStringFormat, localizer.Convert(locales.ratingId), _playerData.Rating));
		// At max level the experience line shows the localized max-level text instead of "current
		// / required".
		if (_playerService.IsMaxLevel)
		{
			stringBuilder.Append(string.Format(profileStringFormat, localizer.Convert(locales.experienceId), localizer.Convert(locales.MaxLevelId)));
		}
		else
		{
			stringBuilder.Append(string.Format(profileDoubleStringFormat, localizer.Convert(locales.experienceId), _playerData.PlayerExperience, nextLevelExpRequirement));
		}
		stringBuilder.Append(string.Format(profileStringFormat, localizer.Convert(locales.defeatsId), achievements.GetLoss()));
		stringBuilder.Append(string.Format(profileStringFormat, localizer.Convert(locales.techsUnlockedId), achievements.Get("TechsUnlocked")));
		stringBuilder.Append(string.Format(profileStringFormat, localizer.Convert(locales.shipsDestroyedId), achievements.Get("ShipsDestroyed")));
		m_text.text = stringBuilder.ToString();
	}

	private Sprite GetProgressionSprite(Genders gender)
	{
		if (gender != Genders.Female)
		{
			return m_maleSprite;
		}
		return m_femaleSprite;
	}
}
