/*
 * Runs one tutorial scenario coroutine at a time and owns the single pointer and single highlight
 * shown over the UI. A scenario starts only when none is running. It stays running until
 * ClientCompleteTutorial stops its coroutine, hides both overlays and raises
 * ClientTutorialCompleted. Marking the tutorial done on the server is a separate call whose
 * callback raises ServerTutorialCompleted. Showing a pointer or highlight destroys the current
 * one, takes the first prefab whose type matches the settings, instantiates it under the pointer
 * container and calls its Setup. The string overloads find a placeholder for the tutorial id and
 * pass on its settings and transform.
 */
using System;
using Data;
using IntegrationTests.Finders;
using JetBrains.Annotations;
using Server.Request;
using Tutorial.Scenarios;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Tutorial
{
    public class TutorialManager : MonoBehaviour
    {
        [Inject] private readonly PlayerData _player;
        [Inject] private readonly PopupManager _popupManager;
        [Inject] private readonly IInstantiator _instantiator;
        [Inject] private readonly ServerManager _serverManager;

        [SerializeField] private Canvas _canvas;
        [SerializeField] private RectTransform _popupContainer;
        [SerializeField] private RectTransform _resourcesContainer;
        [SerializeField] private RectTransform _pointerContainer;

        [SerializeField] private TutorialPointer[] _tutorialPointers;
        [SerializeField] private TutorialHighlight[] _tutorialHighlights;

        private TutorialPointer _pointer;
        private TutorialHighlight _highlight;

        private Coroutine _currentTutorialCoroutine;
        private Transform _transform;

        // This will fire when client actually closed the tutorial (used to clean up the screen)
        // Parameter is tutorialID
        public event Action<string> ClientTutorialCompleted = a => { };

        // This will fire when server received the request to mark it as completed
        // Parameter is tutorialID
        public event Action<string> ServerTutorialCompleted = a => { };

        /// <summary>
        /// _currentTutorialCoroutine is cleared only in ClientCompleteTutorial, so this stays true
        /// after a scenario coroutine ends on its own, until that call.
        /// </summary>
        public bool IsTutorialRunning => _currentTutorialCoroutine != null;

        public RectTransform PopupContainer => _popupContainer;
        public RectTransform ResourcesContainer => _resourcesContainer;

        private void Awake()
        {
            _transform = GetComponent<Transform>();
        }

        public bool IsTutorialCompleted(string tutorialId)
        {
            // Missing tutorial data or a missing list count as not completed.
            return _player.TutorialData?.CompletedTutorials?.Contains(tutorialId) ?? false;
        }

        public bool TryStartTutorial([NotNull] AbstractTutorialScenario scenario)
        {
            if (IsTutorialRunning)
            {
                return false;
            }

            // The scenario object is moved under the manager before its coroutine starts.
            scenario.gameObject.GetComponent<Transform>().SetParent(_transform);
            // The coroutine runs on this component, not on the scenario, and the handler passed to
            // SafeRun hands its exceptions to Debug.LogException.
            _currentTutorialCoroutine = StartCoroutine(scenario.TutorialCoroutine().SafeRun(e =>
            {
                Debug.LogException(e);
            }));
            return true;
        }

        public void ClientCompleteTutorial([NotNull] AbstractTutorialScenario scenario)
        {
            HideAll();
            // The null check lets this run when no scenario is running; the overlays are hidden
            // either way.
            if (_currentTutorialCoroutine != null)
            {
                StopCoroutine(_currentTutorialCoroutine);
                _currentTutorialCoroutine = null;
            }

            ClientTutorialCompleted(scenario.TutorialId);
        }

        public void ServerCompleteTutorial([NotNull] AbstractTutorialScenario scenario, Action onComplete = null)
        {
            var tutorialId = scenario.TutorialId;
            _serverManager.Send(new CompleteTutorialRequest(tutorialId, () =>
            {
                // onComplete runs before ServerTutorialCompleted subscribers are notified.
                onComplete?.Invoke();
                ServerTutorialCompleted(tutorialId);
            }));
        }

        public void ShowPointer([NotNull] TutorialPointerSettings settings, Transform target)
        {
            // The old pointer is removed before validation, so a call that throws still leaves no
            // pointer on screen.
            HidePointer();

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings), "TutorialPointerSettings cannot be null!");
            }

            // Array.Find returns the first matching prefab or null. For settings of type Hand with
            // prefabs Selector and Hand, the second prefab is used.
            var prefab = Array.Find(_tutorialPointers, x => settings.Type == x.Type);
            if (prefab == null)
            {
                throw new ArgumentException($"No pointers found with type {settings.Type}");
            }

            _pointer = Instantiate(prefab, _pointerContainer);
            _pointer.Setup(settings, target);
        }
        
        public void ShowPointer(string tutorialId)
        {
            var placeholder = Finder.PointerPlaceholder(tutorialId).Find();
            if (placeholder == null)
            {
                throw new NullReferenceException("Tutorial pointer for id " + tutorialId + " not found!");
            }

            ShowPointer(placeholder);
        }
        
        public void ShowPointer([NotNull]TutorialPointerPlaceholder placeholder)
        {
            if (placeholder == null)
            {
                throw new ArgumentNullException(nameof(placeholder));
            }
            ShowPointer(placeholder.PointerSettings, placeholder.GetComponent<Transform>());
        }
        
        public void HidePointer()
        {
            // Destroy is deferred to the end of the frame and _pointer is not reset; after that,
            // Unity's null check on the destroyed object reports null.
            if (_pointer != null) _pointer.Destroy();
        }      
        
        public void HideAll()
        {
            HidePointer();
            HideHighlight();
        }

        public void ShowHighlight(string tutorialId)
        {
            var placeholder = Finder.HighlightPlaceholder(tutorialId).Find();
            if (placeholder == null)
            {
                throw new NullReferenceException("Tutorial highlight for id " + tutorialId + " not found!");
            }

            ShowHighlight(placeholder);
        }
        
        public void ShowHighlight([NotNull] TutorialHighlightSettings settings, Transform target)
        {
            HideHighlight();

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings), "TutorialHighlightSettings cannot be null!");
            }

            var prefab = Array.Find(_tutorialHighlights, x => settings.Type == x.Type);
            if (prefab == null)
            {
                throw new ArgumentException($"No highlight found with type {settings.Type}");
            }

            // Highlights share the pointer container with pointers.
            _highlight = Instantiate(prefab, _pointerContainer);
            _highlight.Setup(settings, target);
        }
        
        public void ShowHighlight([NotNull]TutorialHighlightPlaceholder placeholder)
        {
            if (placeholder == null)
            {
                throw new ArgumentNullException(nameof(placeholder));
            }
            ShowHighlight(placeholder.PointerSettings, placeholder.GetComponent<Transform>());
        }
        
        public void HideHighlight()
        {
            if (_highlight != null) _highlight.Destroy();
        }
    }
}
