/*
 * Tutorial available from the class battle preview level that, with no other start condition and
 * without waiting for popups, walks the player through the class battle victory popup. It waits
 * for the popup's animation and highlights the placeholder named TutorialId plus "_step1". It then
 * shows one dialog phrase and ends when that dialog closes.
 */
using System.Collections;
using Campaign.Settings;
using IntegrationTests.Finders;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Tutorial.Scenarios
{
    public class ClassBattleVictoryTutorial : AbstractTutorialScenario
    {
        [SerializeField]
        private PhraseSettings _step1Phrase;

        [Inject] private readonly Settings _settings;

        protected override int MinPlayerLevel => _settings.ClassBattles.PreviewLevel;

        protected override bool WaitForPopup => false;

        protected override bool CanStart() => true;

        public override string TutorialId => "Tutorial_CBV"; //Tutorial - Class Battle Victory

        protected override IEnumerator TutorialCoroutineInternal() {
            var popup = new MonoFinder<ClassBattleVictoryPopup>().Find(false);
            yield return popup.WaitForAnimation();

            var highlight = Finder.HighlightPlaceholder(TutorialId + "_step1").Find(true);
            TutorialManager.ShowHighlight(highlight);

            yield return PopupManager.ShowTutorialDialog(_step1Phrase).WaitForClosing();
        }
    }
}
