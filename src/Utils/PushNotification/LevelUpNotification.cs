/*
 * Schedules one notification a fixed time after the player reaches a configured level during play.
 * It listens for level changes from Init until DeInit and records the startup-relative time of the
 * matching change. When notifications are built, it turns that time into the remaining delay.
 */
using Data;
using Services;
using UnityEngine;
using Zenject;

namespace Utils.PushNotification
{
    public class LevelUpNotification : PushNotificationBase
    {
        [SerializeField] private string _message;
        [SerializeField] private string _actionName;
        [SerializeField] private int _level;
        [SerializeField] private int _time;

        /// <summary>
        /// This stays null until the target level is reached in this session, and no notification
        /// is produced before then.
        /// </summary>
        private float? _levelUpTime;

        [Inject] private readonly PlayerData _player;
        [Inject] private readonly ITimeService _timeService;
        [Inject] private readonly ServerManager _serverManager;

        public override void Init()
        {
            base.Init();
            _player.PlayerLevelChanged += OnPlayerLevelChanged;
        }

        public override void DeInit()
        {
            base.DeInit();
            _player.PlayerLevelChanged -= OnPlayerLevelChanged;
        }

        protected override NotificationData[] ProcessNotifications()
        {
            if (!_levelUpTime.HasValue)
            {
                return new NotificationData[0];
            }

            // Delay is the configured offset minus the time already elapsed since the level-up.
            // Leveling at 100 s, building at 400 s, with an offset of 3600 s, gives 3300 s. A
            // negative result is dropped when the notification is registered.
            var realTime = _levelUpTime.Value - _timeService.RealtimeSinceStartup + _time;
            var data = new NotificationData(id, GetLocalizedTextString(_message), _actionName, (int)realTime);
            return new[] { data };
        }

        private void OnPlayerLevelChanged()
        {
            // Level changes during login are ignored, so loading an existing account at the target
            // level does not start the timer.
            if (_player.PlayerLevel == _level && _serverManager.IsLoginInProgress == false)
            {
                _levelUpTime = _timeService.RealtimeSinceStartup;
            }
        }

        protected override void DrawInspectorInternal()
        {
        }
    }
}
