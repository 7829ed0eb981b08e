/*
 * Runs the operations on its direct children one after another during startup. Start collects the
 * enabled, active children in hierarchy order and starts the first. Update then polls the current
 * operation's progress and completion each frame and starts the next one when it is done.
 * TotalProgress is the sum of MaxProgress over finished operations plus the current operation's
 * progress. When the last operation finishes, or there are none, the manager disables itself,
 * raises AllOperationsCompleted and destroys its GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Operations
{
    public class OperationsManager : MonoBehaviour
    {
        private List<AbstractOperation> _operations;

        private int _currentOperationId;

        private float _completedTasks;

        /// <summary>
        /// The empty default handler means Invoke never meets a null event.
        /// </summary>
        public event Action AllOperationsCompleted = () => { };

        public float TotalProgress { get; private set; }

        public float CurrentProgress { get; private set; }
        
        public float MaxProgress { get; set; }

        private void Start()
        {
            // Each direct child is expected to carry an AbstractOperation component.
            _operations = transform
                .Cast<Transform>()
                .Select(x => x.GetComponent<AbstractOperation>())
                .Where(x => x.enabled && x.gameObject.activeInHierarchy)
                .ToList();
            
            if (_operations.Count > 0)
            {
                StartOperation(0);
                // Example: three operations with MaxProgress 1 each give MaxProgress 3. While the
                // second reports 0.4, TotalProgress is 1 + 0.4 = 1.4.
                MaxProgress = _operations.Sum(o => o.MaxProgress);
            }
            else
            {
                StopOperationsManager();
            }
        }

        private void Update()
        {
            CurrentProgress = _operations[_currentOperationId].Progress;
            TotalProgress = CalcCompletedProgress() + CurrentProgress;
            
            // Completion is seen at most once per frame, so each operation takes at least one
            // frame.
            if (_operations[_currentOperationId].IsCompleted)
            {
                StartNextOperation();
            }
        }

        private float CalcCompletedProgress()
        {
            float progress = 0;
            // Assumes operations finish in list order, so the first _completedTasks entries are
            // the finished ones.
            for (int i = 0; i < _completedTasks; i++)
            {
                progress += _operations[i].MaxProgress;
            }
            return progress;
        }

        private void StartNextOperation()
        {
            _completedTasks++;

            // Advances until the last index, then shuts the manager down.
            if (_currentOperationId < _operations.Count - 1)
            {
                StartOperation(_currentOperationId + 1);
            }
            else
            {
                StopOperationsManager();
            }
        }

        private void StartOperation(int operationId)
        {
            AbstractOperation operation = _operations[operationId];
            _currentOperationId = operationId;
            operation.StartOperation();
        }

        private void StopOperationsManager()
        {
            // Disabling stops Update from indexing the list after it is cleared.
            enabled = false;
            _currentOperationId = 0;
            _operations = new List<AbstractOperation>();
            CurrentProgress = 0f;
            // Set to 1 whatever MaxProgress is.
            TotalProgress = 1f;
            AllOperationsCompleted.Invoke();
            Destroy(gameObject);
        }
    }
}
