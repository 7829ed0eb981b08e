/*
 * At Start, shows the rate-game popup once the first-time flow is complete and the service says it
 * is needed. It makes no later checks.
 */
using UnityEngine;
using Zenject;

namespace Monitors
{
    public class RateGameMonitor : MonoBehaviour
    {
        [Inject]
        private FirstTimeFlow _firstTimeFlow;

        [Inject]
        private RateGameService _rateGameService;

        private void Start()
        {
            if (_firstTimeFlow.IsCompleted() && _rateGameService.IsRateGameNeeded())
            {
                _rateGameService.ShowRateGamePopup();
            }
        }
    }
}
