/*
 * Toggles a notification marker for scanning galaxy coordinates. The marker is visible while the
 * GalaxyCoordinatesTutorial tutorial is not completed. After that, it is visible only while the
 * exploration service reports enough energy to scan some coordinates. Start reads both conditions,
 * applies them and subscribes. The tutorial-completion listener is added only while that tutorial
 * is open; the player's galaxy exploration data changes are always watched and recheck the energy
 * condition. Deactivating the object does not unsubscribe, so a later change can show it again.
 */
using Data;
using GalaxyExploration;
using UnityEngine;
using Zenject;

namespace UI.GalacticExploration
{
    public class GalaxyCoordinatesScannerNotificationIcon : MonoBehaviour
    {
        private const string TutorialId = "GalaxyCoordinatesTutorial";

        [Inject] private readonly Tutorial.TutorialManager _tutorialManager;
        [Inject] private readonly GalaxyExplorationService _galaxyExplorationService;
        [Inject] private readonly PlayerData _playerData;

        private bool _tutorialCompleted;
        private bool _anyCoordinatesCanBeScanned;


        private void Start()
        {
            _tutorialCompleted = _tutorialManager.IsTutorialCompleted(TutorialId);
            CheckCanAnyCoordinatesBeScanned();
            Refresh();
            AddEventListeners();
        }

        private void OnDestroy()
        {
            RemoveEventListeners();
        }

        private void AddEventListeners()
        {
            // Skipped when the tutorial is already done, because the handler only reacts to that
            // tutorial's completion.
            if (_tutorialCompleted == false)
            {
                EventManager.Attach<Events.TutorialCompletedEvent>(OnTutorialCompleted);
            }

            _playerData.GalaxyExplorationDataChanged += OnGalaxyExplorationDataChanged;
        }
        
        private void RemoveEventListeners()
        {
            EventManager.Detach<Events.TutorialCompletedEvent>(OnTutorialCompleted);
            _playerData.GalaxyExplorationDataChanged -= OnGalaxyExplorationDataChanged;
        }

        private void OnTutorialCompleted(Events.TutorialCompletedEvent eventData)
        {
            // Completions of other tutorials are ignored; the listener removes itself after the
            // first matching one.
            if (eventData.TutorialId != TutorialId)
            {
                return;
            }

            EventManager.Detach<Events.TutorialCompletedEvent>(OnTutorialCompleted);

            _tutorialCompleted = true;
            Refresh();
        }

        private void OnGalaxyExplorationDataChanged(GalaxyExplorationDataChangedEventArgs eventArgs)
        {
            CheckCanAnyCoordinatesBeScanned();
            Refresh();
        }

        private void Refresh()
        {
            gameObject.SetActive(_tutorialCompleted == false || _anyCoordinatesCanBeScanned);
        }

        private void CheckCanAnyCoordinatesBeScanned()
        {
            _anyCoordinatesCanBeScanned = _galaxyExplorationService.IsEnoughEnergyForScanAnyCoordinates();
        }
    }
}
