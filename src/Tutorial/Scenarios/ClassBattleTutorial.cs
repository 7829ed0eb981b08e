/*
 * Scripted class-battle tutorial. From the battle selection screen it walks the player through
 * choosing Class mode, opening and closing the class battles info popup, and pressing a class
 * battle button. Each step swaps the dialog phrase and points at an element looked up by a
 * reference id.
 */
using System.Collections;
using Campaign.Settings;
using IntegrationTests.Finders;
using UI.BattleSelection;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Tutorial.Scenarios
{
    public class ClassBattleTutorial : AbstractTutorialScenario
    {
        [SerializeField]
        private PhraseSettings _step1Phrase = default;
        [SerializeField]
        private PhraseSettings _step2Phrase = default;
        [SerializeField]
        private PhraseSettings _step3Phrase = default;
        [SerializeField]
        private PhraseSettings _step4Phrase = default;
        [SerializeField]
        private PhraseSettings _step5Phrase = default;
        [SerializeField]
        private PhraseSettings _step6Phrase = default;

        /// <summary>
        /// The tutorial can only start once the player reaches the class battles required level
        /// from the injected settings.
        /// </summary>
        protected override int MinPlayerLevel => _settings.ClassBattles.RequiredLevel;

        public override string TutorialId => "Tutorial_CB";

        [Inject]
        private readonly Settings _settings = default;

        protected override bool CanStart()
        {
            // Always true, so starting is limited only by the level range, running tutorials and
            // open popups in the base class.
            return true;
        }

        protected override IEnumerator TutorialCoroutineInternal()
        {
            var selection = new MonoFinder<BattleSelectionUi>().Find(false);
            // Clears any earlier choice. Without this, the wait for Class mode below could pass at
            // once.
            selection.ResetSelection();

            LockAll();
            var popup = PopupManager.ShowTutorialDialog(_step1Phrase);
            yield return popup.WaitForClicking();

            LockExceptRef(GameModeSelectionTutorial.Id);
            TutorialManager.ShowPointer(GameModeSelectionTutorial.Id);
            popup.SetNewPhrase(_step2Phrase);
            // Waits until the player switches the selection to Class mode.
            yield return new WaitUntil(() => selection.Mode == BattleSelectionType.Class);

            // Reference ids are TutorialId plus a suffix, for example "Tutorial_CB_step3".
            LockExceptRef(TutorialId + "_step3");
            TutorialManager.ShowPointer(TutorialId + "_step3");
            popup.SetNewPhrase(_step3Phrase);
            yield return PopupManager.WaitForPopupOpen<ClassBattlesInfoPopup>();

            TutorialManager.HideAll();
            TutorialManager.ShowHighlight(TutorialId + "_step4");
            // SetNewPhrase returns the popup, so the new phrase and the wait for a click are
            // chained.
            yield return popup.SetNewPhrase(_step4Phrase).WaitForClicking();

            TutorialManager.HideAll();
            LockExceptRef(TutorialId + "_step5");
            TutorialManager.ShowPointer(TutorialId + "_step5");
            popup.SetNewPhrase(_step5Phrase);
            yield return PopupManager.WaitForPopupHide<ClassBattlesInfoPopup>();
            
            LockExceptRef(TutorialId + "_step6");
            TutorialManager.ShowPointer(TutorialId + "_step6");
            popup.SetNewPhrase(_step6Phrase);

            var battle = new MonoFinder<BattleSelectionClassUi>().Find(false);
            yield return battle.WaitForButtonClick();
            
            // Closes the dialog once the battle button is clicked. The base coroutine then calls
            // Complete.
            popup.Close(false);
        }
    }
}
