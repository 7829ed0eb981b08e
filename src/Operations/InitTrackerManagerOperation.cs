/*
 * Instantiates the tracker manager prefab through the Zenject container so its injections are
 * resolved. It places the object under the configured root at the local origin and completes in
 * the same call.
 */
using UnityEngine;
using Zenject;

namespace Operations
{
    public class InitTrackerManagerOperation : AbstractOperation
    {
        [SerializeField]
        private TrackerManager _trackerManager;

        [SerializeField]
        private Transform _rootForManager;

        [Inject]
        private DiContainer _instantiator;

        protected override void StartOperationInternal()
        {
            GameObject trackerManager = _instantiator.InstantiatePrefab(_trackerManager);
            trackerManager.transform.SetParent(_rootForManager);
            // SetParent keeps the world position by default, so the local position is reset
            // afterwards.
            trackerManager.transform.localPosition = Vector3.zero;

            CompleteOperation();
        }
    }
}
