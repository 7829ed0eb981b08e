/*
 * Step that shows a tutorial dialog with the first configured phrase. It completes when the dialog
 * closes, and closes the dialog if the step is completed some other way.
 */
using System.Collections.Generic;
using System.Linq;
using Campaign.Settings;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Tutorial.Situational
{
    /// <summary>
    /// Отобразить диалог туториала с первой из заданных фраз.
    /// </summary>
    public class ShowDialogStep : AbstractTutorialStep
    {
        [Inject]
        private readonly PopupManager _popupManager = default;
        
        /// <summary>
        /// Фразы диалога.
        /// </summary>
        [SerializeField]
        private List<PhraseSettings> _phrases = default;

        private Popup _popup = default;

        #region Processing
        protected override void OnStartStep()
        {
            // LINQ First throws when the phrase list is empty, so at least one phrase is required.
            _popup = _popupManager.ShowTutorialDialog(_phrases.First());
            _popup.Closed += PopupOnClosed;
        }

        private void PopupOnClosed()
        {
            CompleteStep();
        }

        protected override void OnCompleteStep()
        {
            // Guards against the step being completed before a popup was shown.
            if (_popup == null)
            {
                return;
            }
            
            _popup.Close();
        }
        #endregion
    }
}
