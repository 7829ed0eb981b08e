/*
 * Controls battle speed by writing Time.timeScale: speed steps move through a fixed list of
 * speeds, and Pause and Resume save and restore the scale.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Battle
{
    [UsedImplicitly]
    public class BattleSpeedController
    {
        /// <summary>
        /// The order of this list defines stepping; Speed starts at X1, the first entry.
        /// </summary>
        private readonly List<BattleSpeed> _speeds = new List<BattleSpeed>()
        {
            BattleSpeed.X1, BattleSpeed.X2
        };

        public BattleSpeed Speed { get; private set; } = BattleSpeed.X1;

        private bool _isPaused;
        private float _backupSpeed;

        public void IncreaseSpeed()
        {
            // IndexOf plus one can point past the last entry, and that index is handed to
            // ElementAtOrFirst; the minus-one case below goes to ElementAtOrLast.
            SetSpeed(_speeds.ElementAtOrFirst(_speeds.IndexOf(Speed) + 1));
        }

        public void DecreaseSpeed()
        {
            SetSpeed(_speeds.ElementAtOrLast(_speeds.IndexOf(Speed) - 1));
        }

        public void ResetSpeed()
        {
            SetSpeed(_speeds.FirstOrDefault());
        }

        public void Pause()
        {
            if (!_isPaused)
            {
                // Saves the live scale so Resume can restore it; the flag stops a second Pause
                // from saving 0 over it.
                _backupSpeed = Time.timeScale;
                Time.timeScale = 0f;
                _isPaused = true;
            }
        }

        public void Resume()
        {
            if (_isPaused)
            {
                Time.timeScale = _backupSpeed;
                _isPaused = false;
            }
        }

        private void SetSpeed(BattleSpeed speed)
        {
            if (Speed == speed)
            {
                return;
            }

            Speed = speed;
            // The enum's integer value becomes the time scale directly.
            Time.timeScale = (int)Speed;
        }
    }
}
