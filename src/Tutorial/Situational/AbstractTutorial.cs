/*
 * Runs a fixed list of tutorial steps once per player, keyed by a tutorial id that is checked
 * against the player's completed-tutorial list. A start attempt first passes guards and may wait
 * until no popup other than a timeout popup is open. It then sends a completion request to the
 * server, and only that request's callback starts the first step. Each step's StepCompleted event
 * either moves to the next list entry or, when the step asks to interrupt, ends the tutorial by
 * dropping all listeners. Subclasses add their own triggers through Subscribe and Unsubscribe and
 * call TryToStartTutorial.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using Server.Request;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Tutorial.Situational
{
    public abstract class AbstractTutorial : MonoBehaviour
    {
        [SerializeField] private string _tutorialId;
        [SerializeField] private bool _waitForAllPopupsAndStart = true;
        [SerializeField] private List<AbstractTutorialStep> _steps;

        [Inject] protected PlayerData Player;
        [Inject] protected PopupManager PopupManager;
        [Inject] private ServerManager _serverManager;

        private AbstractTutorialStep _currentStep;

        private IEnumerator _waitForPopups;

        protected virtual bool TutorialCanBeStarted => true;

        private bool IsTutorialCompleted => Player.TutorialData.CompletedTutorials.Contains(_tutorialId);

        private void Awake()
        {
            if (IsTutorialCompleted)
            {
                // Destroy is deferred to the end of the frame, so listeners are still added below
                // and are removed again in OnDestroy.
                Destroy(gameObject);
            }
            
            AddEventListeners();
        }

        private void OnDestroy()
        {
            RemoveAllEventListeners();
        }

        protected virtual void Subscribe()
        {
        }

        protected virtual void Unsubscribe()
        {
        }

        protected void TryToStartTutorial()
        {
            // _currentStep is never cleared, so once the first step has started, every later call
            // returns here, even after the tutorial ends.
            if (_currentStep != null || IsTutorialCompleted || !TutorialCanBeStarted)
            {
                return;
            }

            if (_waitForAllPopupsAndStart)
            {
                // Restarting the wait keeps at most one waiting coroutine alive when several
                // triggers fire before the popups close.
                if (_waitForPopups != null)
                {
                    StopCoroutine(_waitForPopups);
                }

                _waitForPopups = WaitForAllPopupsAndStart();
                StartCoroutine(_waitForPopups);
            }
            else
            {
                StartTutorialInternal();
            }
        }

        private void AddEventListeners()
        {
            Subscribe();
            foreach (var step in _steps)
            {
                step.StepCompleted += OnStepCompleted;
            }
        }

        private void RemoveAllEventListeners()
        {
            Unsubscribe();
            foreach (var step in _steps)
            {
                step.StepCompleted -= OnStepCompleted;
            }
        }

        private void OnStepCompleted(AbstractTutorialStep completedStep)
        {
            if (completedStep.TutorialShouldBeInterrupted)
            {
                CompleteTutorial();
            }
            else
            {
                StartNextStep();
            }
        }

        private IEnumerator WaitForAllPopupsAndStart()
        {
            yield return new WaitWhile(PopupManager.IsAnyPopupOpenedExceptTimeout);
            StartTutorialInternal();
        }

        private void CompleteTutorial()
        {
            RemoveAllEventListeners();
        }

        private void StartTutorialInternal()
        {
            var request = new CompleteTutorialRequest(_tutorialId, OnTutorialCompleted);
            _serverManager.Send(request);
        }

        private void StartFirstStep()
        {
            // First throws on an empty step list.
            var firstStep = _steps.First();
            _currentStep = firstStep;
            firstStep.StartStep();
        }

        private void OnTutorialCompleted()
        {
            StartFirstStep();
        }

        private void StartNextStep()
        {
            var completedStepIndex = _steps.IndexOf(_currentStep);
            var nextStepIndex = completedStepIndex + 1;

            // Example: with three steps and index 2 just completed, nextStepIndex is 3, which
            // exceeds 2, so the tutorial ends.
            if (nextStepIndex > _steps.Count - 1)
            {
                CompleteTutorial();
                return;
            }

            _currentStep = _steps[nextStepIndex];
            _steps[nextStepIndex].StartStep();
        }
    }
}
