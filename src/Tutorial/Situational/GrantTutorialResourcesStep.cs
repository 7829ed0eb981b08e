using System.Collections;
using Data;
using Server;
using Server.Request;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Tutorial.Situational
{
    /// <summary>
    /// Выдача наград за шаг туториала.
    /// </summary>
    public class GrantTutorialResourcesStep : AbstractTutorialStep
    {
        [Inject]
        private readonly ServerManager _serverManager = default;
        [Inject]
        private readonly PopupManager _popupManager = default;
        [Inject]
        private readonly PlayerData _playerData = default;
        [Inject]
        private readonly TutorialManager _tutorialManager = default;

        [SerializeField]
        private string _resourcesPackId = default;

        #region Processing
        protected override void OnStartStep()
        {
            // The step stays open until the server responds; a server error completes it through
            // the base class instead.
            GrantTutorialResourcesRequest request =
                new GrantTutorialResourcesRequest(_resourcesPackId, OnRequestComplete);
            _serverManager.Send(request);
        }
        
        /// <summary>
        /// При получении результата запроса выдачи ресурсов: показать всплывающие окна выдачи ресурсов и завершить шаг.
        /// </summary>
        /// <param name="soft">Количество выданного мягкого ресурса.</param>
        /// <param name="hard">Количество выданного твердого ресурса.</param>
        private void OnRequestComplete(int soft, int hard)
        {
            StartCoroutine(ShowPopupsAndComplete(soft, hard));
        }
        
        /// <summary>
        /// Показать всплывающие окна выдачи ресурсов и завершить шаг.
        /// </summary>
        /// <param name="soft">Количество выданного мягкого ресурса.</param>
        /// <param name="hard">Количество выданного твердого ресурса.</param>
        private IEnumerator ShowPopupsAndComplete(int soft, int hard)
        {
            // Zero or negative amounts show no popup. If a show call returns null, the
            // null-conditional yields null, which only waits one frame.
            if (soft > 0)
            {
                yield return _popupManager.ShowSoftGainPopup(soft, true)?.WaitForClosing();
            }
            
            if (hard > 0)
            {
                yield return _popupManager.ShowHardGainPopup(hard, true)?.WaitForClosing();
            }

            // Completes only after every shown popup has closed, so rewards are acknowledged
            // before the next step.
            CompleteStep();
        }
        #endregion
    }
}
