/*
 * Allows a rewarded video only when the time left until the player's stored ad reset time is zero
 * or less.
 */
using Data;
using Services;
using Zenject;

namespace Advertisement
{
    public class AdService
    {
        [Inject]
        private readonly PlayerData _player;

        [Inject]
        private readonly Settings _settings;

        [Inject]
        private readonly TimeService _timeService;
        
        public bool IsRewardVideoAllowed => SecondsToReset <= 0;

        public int SecondsToReset => _timeService.SecondsLeftTo(_player.AdData.NextResetTime);
    }
}
