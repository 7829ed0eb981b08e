/*
 * Requests exchange data from the server, always with the flag true, once server time reaches the
 * data's next reset time. Subscribing in OnEnable re-evaluates the current data on every enable.
 * Each data change replaces the pending per-frame wait.
 */
using System.Collections;
using Data;
using Data.Purchases;
using Server.Request;
using UnityEngine;
using Zenject;

namespace Monitors
{
    public class ExchangeMonitor : MonoBehaviour
    {
        [Inject]
        private readonly ServerManager _serverManager;

        [Inject]
        private readonly PlayerData _player;

        private Coroutine _monitorCoroutine;

        private void OnEnable()
        {
            _player.ExchangeDataChanged += OnDataChanged;
            OnDataChanged(_player.ExchangeData);
        }

        private void OnDisable()
        {
            _player.ExchangeDataChanged -= OnDataChanged;
        }

        private IEnumerator Monitor(long targetTime)
        {
            while (targetTime > _player.ServerTime)
            {
                yield return null;
            }

            _serverManager.Send(new GetExchangeDataRequest(true));
        }

        private void OnDataChanged(ExchangeData e)
        {
            if (_monitorCoroutine != null)
            {
                StopCoroutine(_monitorCoroutine);
            }

            // Unlike the class battle monitor, zero also starts a wait. With a target of 0, the
            // loop exits on the first step whenever server time is not negative.
            if (e.NextResetTime >= 0)
            {
                _monitorCoroutine = StartCoroutine(Monitor(e.NextResetTime));
            }
        }
    }
}
