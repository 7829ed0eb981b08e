/*
 * Polls every frame for the daily reset. Once the service's next reset time is at or before server
 * time, it requests fresh daily quest data a single time. It then stays idle until a
 * DailyQuestDataUpdated event clears the pending flag.
 */
using Services;
using UnityEngine;
using Zenject;

namespace DailyQuests
{
    public class DailyQuestMonitor : MonoBehaviour
    {
        [Inject] private DailyQuestService _dailyQuestService;
        [Inject] private TimeService _timeService;

        private bool _timeRequested;

        private void Start()
        {
            EventManager.Attach<DailyQuestDataUpdated>(OnDailyQuestUpdated);
        }

        private void Update()
        {
            if (_timeRequested)
            {
                return;
            }

            if (_dailyQuestService.NextResetTime <= _timeService.ServerTime)
            {
                // The flag is set before the request, so a new request is not sent every frame
                // while the reply is pending.
                _timeRequested = true;
                _dailyQuestService.RequestDailyQuestData();
            }
        }

        private void OnDestroy()
        {
            EventManager.Detach<DailyQuestDataUpdated>(OnDailyQuestUpdated);
        }

        private void OnDailyQuestUpdated(DailyQuestDataUpdated e)
        {
            _timeRequested = false;
        }
    }
}
