/*
 * Tutorial that guides choosing the class battle mode, limited to levels from the preview level up
 * to one below the required level. It retries starting whenever the player level, player menu tab
 * or shipyard tab changes. It starts only if not completed while the shipyard's battle selection
 * tab is open. The coroutine then shows four phrases, locking input and pointing at the class
 * option until the player picks it.
 */
using System;
using System.Collections;
using Campaign.Settings;
using IntegrationTests.Finders;
using JetBrains.Annotations;
using UI;
using UI.BattleSelection;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Tutorial.Scenarios
{
    public class GameModeSelectionTutorial : AbstractTutorialScenario
    {
        /// <summary>
        /// Shared as TutorialId and as the reference used for unlocking and pointing.
        /// </summary>
        internal const string Id = "Tutorial_GMS";

        [Inject] private readonly PlayerMenu _playerMenu;
        [Inject] private readonly ShipyardUI _shipyardUI;
        [Inject] private readonly Settings _settings;

        [SerializeField]
        private PhraseSettings _step1Phrase;
        [SerializeField]
        private PhraseSettings _step2Phrase;
        [SerializeField]
        private PhraseSettings _step3Phrase;
        [SerializeField]
        private PhraseSettings _step4Phrase;
        [SerializeField]
        private TutorialHighlightSettings _step3Highlight;

        public override string TutorialId => Id;

        protected override int MinPlayerLevel => _settings.ClassBattles.PreviewLevel;

        /// <summary>
        /// A required level of 10 gives a maximum of 9.
        /// </summary>
        protected override int MaxPlayerLevel => _settings.ClassBattles.RequiredLevel - 1;

        protected override void Subscribe() {
            Player.PlayerLevelChanged += TryStart;
            _playerMenu.TabChanged += OnPlayerMenuTabChanged;
            EventManager.Attach<ShipyardTabActivated>(OnShipyardTabActivated);
        }

        /// <summary>
        /// Removes the same three handlers Subscribe adds, so both lists must change together.
        /// </summary>
        protected override void Unsubscribe() {
            Player.PlayerLevelChanged -= TryStart;
            _playerMenu.TabChanged -= OnPlayerMenuTabChanged;
            EventManager.Detach<ShipyardTabActivated>(OnShipyardTabActivated);
        }

        private void OnPlayerMenuTabChanged(PlayerMenuTabType e) => TryStart();

        private void OnShipyardTabActivated(ShipyardTabActivated e) => TryStart();

        protected override bool CanStart() {
            if (IsCompleted)
                return false;

            if (_playerMenu.CurrentTab != PlayerMenuTabType.Shipyard)
                return false;

            if (_shipyardUI.CurrentTab != ShipyardTabType.BattleSelection)
                return false;
            
            return true;
        }

        protected override IEnumerator TutorialCoroutineInternal() {
            BattleSelectionUi selection = new MonoFinder<BattleSelectionUi>().Find(false);
            selection.ResetSelection();

            // Everything is locked while the first phrase waits for a click. After that, only
            // items referenced by TutorialId stay usable while the pointer shows.
            LockAll();

            var popup = PopupManager.ShowTutorialDialog(_step1Phrase);

            yield return popup.WaitForClicking();

            LockExceptRef(TutorialId);

            popup.SetNewPhrase(_step2Phrase);

            TutorialManager.ShowPointer(TutorialId);

            // The coroutine waits here until the selection mode becomes Class.
            yield return new WaitUntil(() => selection.Mode == BattleSelectionType.Class);

            // After the choice, input is locked again and the class button is highlighted. The
            // third phrase waits for a click, and the tutorial ends when the fourth phrase, given
            // RequiredLevel, is closed.
            TutorialManager.HidePointer();
            LockAll();

            var classButton = new MonoFinder<BattleSelectionItem>(x => x.Type == BattleSelectionType.Class).Find(true);
            TutorialManager.ShowHighlight(_step3Highlight, classButton.GetComponent<RectTransform>());

            yield return popup.SetNewPhrase(_step3Phrase).WaitForClicking();
            yield return popup.SetNewPhrase(_step4Phrase, true, _settings.ClassBattles.RequiredLevel).WaitForClosing();
        }
    }
}
