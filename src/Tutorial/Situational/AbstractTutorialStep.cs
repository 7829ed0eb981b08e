using System;
using System.Collections.Generic;
using Server;
using Server.Request;
using UI;
using UnityEngine;
using Zenject;

namespace Tutorial.Situational
{
    public abstract class AbstractTutorialStep : MonoBehaviour
    {
        /// <summary>
        /// Имена элементов которые не нужно блокировать во время выполнения шага.
        /// </summary>
        [SerializeField]
        private List<string> _unlockElements = null;

        /// <summary>
        /// Произошло событие старта шага.
        /// </summary>
        public event Action StepStarted;
        /// <summary>
        /// Произошло событие завершения шага.
        /// </summary>
        public event Action<AbstractTutorialStep> StepCompleted;

        /// <summary>
        /// Срочно ли нужно прервать туториал?
        /// </summary>
        public bool TutorialShouldBeInterrupted { get; set; }

        /// <summary>
        /// Название элементов, которые не нужно блокировать. Например, если нужно заблокировать всё, а только пару элементов оставить доступными.
        /// </summary>
        public List<string> UnlockElements => _unlockElements;

        [Inject]
        protected readonly UIManager UiManager = default;
        [Inject]
        private readonly ServerManager _serverManager = default;

        /// <summary>
        /// Шаг начал выполняться?
        /// </summary>
        private bool _stepStarted = default;

        #region MonoBehaviour
        private void OnDestroy()
        {
            Unsubscribe();
        }
        #endregion

        /// <summary>
        /// Запустить шаг.
        /// </summary>
        public void StartStep()
        {
            // Guards against a second start, which would lock the UI again and double-subscribe
            // every handler.
            if (_stepStarted)
            {
                return;
            }

            _stepStarted = true;

            // Locking happens before subscribing and before OnStartStep, so a step that completes
            // synchronously inside OnStartStep still unlocks afterwards.
            UiManager.Lock(UnlockElements.ToArray());
            Subscribe();

            OnStartStep();

            // Rechecked because OnStartStep may already have called CompleteStep, which clears the
            // flag; in that case StepStarted is never raised.
            if (_stepStarted)
            {
                StepStarted?.Invoke();
            }
        }

        /// <summary>
        /// Завершить шаг.
        /// </summary>
        public void CompleteStep()
        {
            // Completing a step that was never started, or was already completed, does nothing, so
            // late callbacks are harmless.
            if (!_stepStarted)
            {
                return;
            }
            
            CompleteStepInternal();
        }

        #region Processing
        /// <summary>
        /// Подписаться на события шага.
        /// </summary>
        protected virtual void SubscribeInternal()
        {
            
        }
        /// <summary>
        /// Отписаться от событий шага.
        /// </summary>
        protected virtual void UnsubscribeInternal()
        {
            
        }

        /// <summary>
        /// При запуске шага.
        /// </summary>
        protected virtual void OnStartStep()
        {
            
        }
        /// <summary>
        /// При завершении шага.
        /// </summary>
        protected virtual void OnCompleteStep()
        {
            
        }
        #endregion
        
        #region Inner Processing
        private void Subscribe()
        {
            _serverManager.ErrorInResponseOccurred += OnErrorInResponseOccurred;
            SubscribeInternal();
        }
        
        private void Unsubscribe()
        {
            _serverManager.ErrorInResponseOccurred -= OnErrorInResponseOccurred;
            UnsubscribeInternal();
        }

        private void CompleteStepInternal()
        {
            // Unsubscribing first keeps a server error raised during OnCompleteStep from
            // re-entering this method.
            Unsubscribe();
            
            OnCompleteStep();
            // Cleared before StepCompleted fires, so listeners that restart this step are not
            // rejected by the guard in StartStep.
            _stepStarted = false;
            
            UiManager.Unlock();
            StepCompleted?.Invoke(this);
        }
        #endregion
        
        #region Event handlers
        /// <summary>
        /// При возникновении ошибки в ответе от сервера.
        /// </summary>
        private void OnErrorInResponseOccurred()
        {
            // Any server error ends the running step and flags the tutorial to stop; the flag is
            // raised before completion so StepCompleted listeners can see it.
            TutorialShouldBeInterrupted = true;
            CompleteStepInternal();
        }
        #endregion
    }
}
