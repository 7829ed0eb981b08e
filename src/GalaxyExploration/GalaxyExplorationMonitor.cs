/*
 * A Unity component that restarts its coroutines from scratch on every exploration data change.
 * The first coroutine waits until the energy reset time passes and then asks the server to update
 * scanner energy. The second shows a popup for the first pending coordinates once no scan popup is
 * open.
 */
using System.Collections;
using System.Linq;
using Data;
using Server;
using Server.Request;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace GalaxyExploration
{
	public class GalaxyExplorationMonitor : MonoBehaviour
	{
		private const int UndefinedId = -1;

		[Inject]
		private PlayerData _playerData;
		[Inject]
		private ServerManager _serverManager;
		[Inject]
		private FirstTimeFlow _firstTimeFlow;
		[Inject]
		private GalaxyExplorationService _galaxyExplorationService;
		[Inject]
		private PopupManager _popupManager;
		[Inject]
		private Settings _settings;

		/// <summary>
		/// Holds the id of the pending coordinates whose popup was already shown, so a restart does
		/// not show it again; -1 means none.
		/// </summary>
		private long _processingPendingId = UndefinedId;

		private void Start()
		{
			_playerData.GalaxyExplorationDataChanged += OnGalaxyExplorationDataChanged;
			RestartMonitor();
		}

		private void OnDestroy()
		{
			_playerData.GalaxyExplorationDataChanged -= OnGalaxyExplorationDataChanged;
		}

		private void OnGalaxyExplorationDataChanged(GalaxyExplorationDataChangedEventArgs eventArgs)
		{
			RestartMonitor();
		}

		private void RestartMonitor()
		{
			StopAllCoroutines();
			TryToStartEnergyMonitoring();
			CheckPendingCoordinates();
		}

		private void TryToStartEnergyMonitoring()
		{
			if (_galaxyExplorationService.IsEnergyFull())
			{
				return;
			}

			StartCoroutine(MonitorEnergy());
		}

		private IEnumerator MonitorEnergy()
		{
			// Polls once a second. The request goes out only once the reset time has passed and
			// the first-time flow is completed.
			while (_galaxyExplorationService.GetSecondsToReset() > 0 || _firstTimeFlow.IsCompleted() == false)
			{
				yield return new WaitForSeconds(1.0f);
			}

			_serverManager.Send(new UpdateScannerEnergyRequest());
		}

		private void CheckPendingCoordinates()
		{
			var pending = _playerData.GalaxyExplorationData.PendingCoordinates.FirstOrDefault();

			if (pending == null)
			{
				_processingPendingId = UndefinedId;
				return;
			}

			if (pending.Id == _processingPendingId)
			{
				return;
			}

			StartCoroutine(WaitScanPopup(() =>
			{
				// The id is set only when the popup actually opens. If a data change stops the
				// wait first, the next restart waits again for the same item.
				_processingPendingId = pending.Id;
				_popupManager.ShowPendingCoordinatesPopup(pending);
			}));
		}

		private IEnumerator WaitScanPopup(System.Action onComplete)
		{
			yield return new WaitWhile(() => _popupManager.IsAnyPopupOpened(x => x is ScanCoordinatesPopup));
			onComplete();
		}
	}
}
