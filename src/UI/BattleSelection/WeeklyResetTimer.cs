/*
 * Shows the time left until the class battle reset, counting down from the moment it is enabled.
 * Every ClassBattleDataChanged restarts the countdown so the text reflects the new data.
 */
using System.Collections;
using Data.Matchmaking;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Data;

namespace UI.BattleSelection
{
    public class WeeklyResetTimer : MonoBehaviour
    {
        [SerializeField] private Text _text;

        [Inject] private readonly MatchmakingService _matchmakingService;
        [Inject] private readonly PlayerData _player;

        private Coroutine _timeCoroutine;

        private void OnEnable()
        {
            _player.ClassBattleDataChanged += OnDataChanged;
            OnDataChanged(null);
        }

        private void OnDisable()
        {
            _player.ClassBattleDataChanged -= OnDataChanged;
        }

        private IEnumerator Countdown()
        {
            // -1 matches no real minute, so the first pass always writes the text.
            int prevMinute = -1;
            while (true)
            {
                int total = _matchmakingService.GetClassResetTimeLeft();
                int minute = total / 60;
                // The text changes only when the whole-minute value changes: at 125 seconds the
                // minute is 2, and the text is rewritten when the time reaches 119.
                if (minute != prevMinute)
                {
                    prevMinute = minute;
                    _text.text = _matchmakingService.GetClassResetTimeLeftText(true);
                }

                // The loop ends after showing the text for zero seconds left.
                if (total == 0)
                {
                    break;
                }
                yield return null;
            }
        }

        private void OnDataChanged(ClassBattleData e)
        {
            if (_timeCoroutine != null)
            {
                StopCoroutine(_timeCoroutine);
            }

            _timeCoroutine = StartCoroutine(Countdown());
        }
    }
}
