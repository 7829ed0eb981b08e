/*
 * Each time the sibling tutorial step starts, finds a scene object by name and hands its transform
 * to a subclass. The step must sit on the same GameObject, because Awake looks it up there and
 * subscribes at once. A search polls at the end of every frame until an object turns up, with no
 * time limit. When the step completes or starts again, any search still running is stopped.
 */
using System.Collections;
using IntegrationTests.Finders;
using UnityEngine;
using Zenject;

namespace Tutorial.Situational
{
    public abstract class AbstractTutorialGraphicOnObject : MonoBehaviour
    {
        [SerializeField] protected string _targetGameObjectName;
        [SerializeField] private bool _searchTargetByContains;
        
        [Inject] protected TutorialManager TutorialManager;

        protected AbstractTutorialStep TutorialStep;

        private Coroutine _searchCoroutine;

        protected abstract void OnObjectFound(Transform targetTransform);
        protected abstract void OnStepCompleted(AbstractTutorialStep completedStep);

        private void Awake()
        {
            TutorialStep = GetComponent<AbstractTutorialStep>();

            Subscribe();
        }

        private void OnDestroy()
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            TutorialStep.StepStarted += OnStepStarted;
            // StopSearch is added before OnStepCompleted, so the search has already stopped when
            // the subclass handler runs.
            TutorialStep.StepCompleted += StopSearch;
            TutorialStep.StepCompleted += OnStepCompleted;
        }

        private void Unsubscribe()
        {
            TutorialStep.StepStarted -= OnStepStarted;
            TutorialStep.StepCompleted -= StopSearch;
            TutorialStep.StepCompleted -= OnStepCompleted;
        }

        private void OnStepStarted()
        {
            StopSearch(TutorialStep);
            _searchCoroutine = StartCoroutine(WaitToFindByNameAndPlacePointer());
        }

        /// <summary>
        /// The step parameter is unused; it only matches the StepCompleted handler signature.
        /// </summary>
        private void StopSearch(AbstractTutorialStep step)
        {
            if (_searchCoroutine != null)
            {
                StopCoroutine(_searchCoroutine);
                _searchCoroutine = null;
            }
        }

        private IEnumerator WaitToFindByNameAndPlacePointer()
        {
            Transform firstGameObjectTransform = null;
            while (firstGameObjectTransform == null)
            {
                yield return new WaitForEndOfFrame();
                
                var findingGameObject = GameObjectFinder.FindGameObject(_targetGameObjectName, _searchTargetByContains);

                // The ?. keeps a missing object from throwing; the loop simply tries again on the
                // next frame.
                firstGameObjectTransform = findingGameObject?.transform;
            }

            OnObjectFound(firstGameObjectTransform);
        }
    }
}
