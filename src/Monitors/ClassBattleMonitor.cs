/*
 * Asks the server for fresh class battle data once the player's server time reaches the next reset
 * time in the current data. Each change to that data cancels any pending wait. When the new reset
 * time is positive, it starts a new coroutine that compares against server time every frame.
 */
using System.Collections;
using Data;
using Data.Matchmaking;
using IntegrationTests.Finders;
using Server.Request;
using UI;
using UI.BattleSelection;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Monitors
{
    public class ClassBattleMonitor : MonoBehaviour
    {
        [Inject]
        private readonly ServerManager _serverManager;
        
        [Inject]
        private readonly PopupManager _popupManager;
        
        [Inject]
        private readonly PlayerData _player;

        private Coroutine _monitorCoroutine;

        private void Start()
        {
            _player.ClassBattleDataChanged += OnDataChanged;
            OnDataChanged(_player.ClassBattleData);
        }

        private void OnDestroy()
        {
            _player.ClassBattleDataChanged -= OnDataChanged;
        }

        private IEnumerator Monitor(long targetTime)
        {
            // Polls every frame against ServerTime instead of a fixed delay, so the wait follows
            // server time as it updates.
            while (targetTime > _player.ServerTime)
            {
                yield return null;
            }

            // The non-short-circuit `|` evaluates both sides, so the UI lookup always runs. The
            // flag is true when the info popup is open or the battle selection UI is active and
            // enabled.
            bool needData = _popupManager.IsAnyPopupOpened(p => p is ClassBattlesInfoPopup) |
                            new MonoFinder<BattleSelectionUi>().Find(true).isActiveAndEnabled;

            _serverManager.Send(new GetClassBattleDataRequest(needData));
        }

        private void OnDataChanged(ClassBattleData e)
        {
            // Stops the earlier wait so that at most one request is pending per data change.
            if (_monitorCoroutine != null)
            {
                StopCoroutine(_monitorCoroutine);
            }

            // A reset time of zero or less means no reset is scheduled, so nothing is monitored.
            if (e.NextResetTime > 0)
            {
                _monitorCoroutine = StartCoroutine(Monitor(e.NextResetTime));
            }
        }
    }
}
