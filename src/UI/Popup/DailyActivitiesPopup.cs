/*
 * Shows the daily tasks and a countdown to the next reset. Awake collects the child task views,
 * subscribes to quest-data updates and requests the daily achievements. Each update re-initializes
 * every task, and Update rewrites the timer text only when the seconds value changes.
 */
using System.Collections.Generic;
using System.Linq;
using DailyQuests;
using DG.Tweening;
using Extensions;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.GamesService;
using Zenject;

namespace UI.Popup
{
    public class DailyActivitiesPopup : Popup
	{
		[SerializeField] private Button _achievementsButton = null;
		[SerializeField] private Text _timerText = null;
		[SerializeField] private List<DailyTask> _refreshTask = null;

		[Inject] private DailyQuestService _dailyQuestService = null;
		[Inject] private TimeService _timeService = null;
		[Inject] private GamesServiceManager _gamesService = null;

		/// <summary>
		/// Starting at int.MinValue makes the first Update always write the timer.
		/// </summary>
		private int _prevTime = int.MinValue;

		private void Awake()
		{
			_achievementsButton.onClick.AddListener(ShowAchievements);
			EventManager.Attach<DailyQuestDataUpdated>(OnDailyQuestDataUpdated);
			// Replaces the serialized list with the children found at runtime; OrderBy is stable
			// and puts the total task last, so it re-initializes after the individual tasks.
			_refreshTask = GetComponentsInChildren<DailyTask>().OrderBy(x => x is DailyTaskTotal ? 1 : 0).ToList();

			BehaviourSingleton<Achievements>.Instance.GetDaily();
		}

		private void ShowAchievements()
		{
			_gamesService.ShowAchievementsUI(() => { Debug.Log("Achievements UI Closed"); });
		}
		
		private void OnDestroy()
		{
			// Matches the Attach in Awake, so the popup stops receiving events once destroyed.
			EventManager.Detach<DailyQuestDataUpdated>(OnDailyQuestDataUpdated);
		}

		private void OnDailyQuestDataUpdated(DailyQuestDataUpdated e)
		{
			if (_refreshTask != null)
				foreach (var t in _refreshTask)
				{
					t.Init();
				}
		}

		private void Update()
		{
			int seconds = _timeService.SecondsLeftTo(_dailyQuestService.NextResetTime);
			if (_prevTime != seconds)
			{
				_prevTime = seconds;
				_timerText.text = StringUtil.TimeToString(seconds);
			}
		}
	}
}
