/*
 * Base class for startup steps. StartOperation records the real start time, marks the step started
 * and calls the subclass hook. A subclass must call CompleteOperation when it finishes; that sets
 * progress to its maximum, flags completion and logs the elapsed milliseconds. OperationsManager
 * polls IsCompleted to move on.
 */
using UnityEngine;

namespace Operations
{
    public abstract class AbstractOperation : MonoBehaviour
    {
        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Stays 0 until a subclass sets it or completion sets it to MaxProgress.
        /// </summary>
        public virtual float Progress { get; protected set; }

        public virtual float MaxProgress => 1f;

        protected bool IsStarted { get; private set; }

        private float _startTime;

        public void StartOperation()
        {
            _startTime = Time.realtimeSinceStartup;
            IsStarted = true;
            StartOperationInternal();
        }

        protected void CompleteOperation()
        {
            Progress = MaxProgress;
            IsCompleted = true;
            // Clearing IsStarted lets subclasses tell a finished step from a pending one.
            IsStarted = false;

            // Example: started at 2.0 s and completed at 2.35 s logs 350ms.
            float elapsedTime = (Time.realtimeSinceStartup - _startTime) * 1000f;
            Debug.Log($"{GetType()} completed in {elapsedTime}ms");
        }

        protected abstract void StartOperationInternal();
    }
}
