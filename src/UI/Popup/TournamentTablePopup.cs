/*
 * Shows a live countdown to the tournament's end and fills two leaderboards, current and previous,
 * with rows created through the DI container. The countdown is a coroutine started in Start and
 * kept in a field so it can stop itself. SetTournamentTable fills both lists. Rows are only
 * appended, so each call adds another full set.
 */
using System.Collections;
using System.Collections.Generic;
using UI.Tournaments;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class TournamentTablePopup : Popup
    {
        [SerializeField] private Text _tournamentEndTime;
        [SerializeField] private Button _showPreviousTournamentButton;
        [SerializeField] private Button _showRewardsButton;

        [SerializeField] private TournamentTableRowPanel _previousTournamentTableRowPrefab;
        [SerializeField] private Transform _playersInPreviousTournamentListRoot;

        [SerializeField] private TournamentTableRowPanel _currentTournamentTableRowPrefab;
        [SerializeField] private Transform _playersInCurrentTournamentListRoot;


        [Inject] private readonly DiContainer _diContainer;
        [Inject] private readonly Localizer _localizer;
        [Inject] private readonly Tournament.TournamentService _tournamentService;
        [Inject] private readonly Services.TimeService _timeService;

        /// <summary>
        /// Holds the running countdown enumerator so StopTimer can stop that exact coroutine.
        /// </summary>
        private IEnumerator _tournamentEndsIn;


        void Awake()
        {
            _showPreviousTournamentButton.onClick.AddListener(ShowPreviousTournament);
            _showRewardsButton.onClick.AddListener(ShowRewards);
        }

        void Start()
        {
            _tournamentEndsIn = SetTournamentEndsIn();
            StartCoroutine(_tournamentEndsIn);
        }


        IEnumerator SetTournamentEndsIn()
        {
            while (true)
            {
                // Remaining time is the tournament end minus server time. An end of 1000 at server
                // time 940 gives 60, which is formatted for display.
                var endsIn = _tournamentService.TournamentEndTime - _timeService.ServerTime;
                // Once the end has passed, the timer stops and the label keeps its last value.
                // Zero is still displayed.
                if (endsIn < 0)
                {
                    StopTimer();
                    yield break;
                }
                _tournamentEndTime.text = Utils.StringUtil.TimeToString(endsIn);

                // Waits one real-time second, so the countdown is not affected by time scaling.
                yield return new WaitForSecondsRealtime(1f);
            }
        }

        void StopTimer()
        {
            StopCoroutine(_tournamentEndsIn);
        }

        void ShowRewards()
        {
        }

        void ShowPreviousTournament()
        {
        }

        /// <summary>
        /// Current top rows go under the current list root and previous top rows under the previous
        /// list root.
        /// </summary>
        public void SetTournamentTable(Tournament.TournamentTable tournamentTable)
        {
            SetCurrentTournamentPlayers(tournamentTable.CurrentTop);
            SetPreviousTournamentPlayers(tournamentTable.PreviousTop);
        }

        void SetCurrentTournamentPlayers(IEnumerable<Tournament.TournamentTableRow> players)
        {
            // Places start at 0, so the first player in the sequence receives place 0.
            var place = 0;
            foreach (var player in players)
            {
                // Created through the DI container so each row receives its injected dependencies.
                var row = _diContainer.InstantiatePrefabForComponent<TournamentTableRowPanel>(_currentTournamentTableRowPrefab);
                row.SetTournamentTableRow(player, place);
                // Rows are parented after creation, keeping local position and scale.
                row.transform.SetParent(_playersInCurrentTournamentListRoot, false);
                place++;
            }
        }

        void SetPreviousTournamentPlayers(IEnumerable<Tournament.TournamentTableRow> players)
        {
            var place = 0;
            foreach (var player in players)
            {
                var row = _diContainer.InstantiatePrefabForComponent<TournamentTableRowPanel>(_previousTournamentTableRowPrefab);
                row.SetTournamentTableRow(player, place);
                row.transform.SetParent(_playersInPreviousTournamentListRoot, false);
                place++;
            }
        }
    }
}
