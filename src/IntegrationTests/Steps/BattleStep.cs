/*
 * Drives a test through the end of one battle. If asked, it first waits for a tutorial popup and
 * clicks the health meter. It then waits for the battle reward event, then for the result popup
 * and any level-up and blueprint-unlock popups, before pressing OK and waiting for the doors. The
 * player level is read before anything is awaited so the nested result step can tell whether a
 * level-up happened.
 */
using System.Collections;
using System.Linq;
using Data;
using UI;
using UI.Popup;
using UnityEngine;
using YieldInstructions;

namespace IntegrationTests.Steps
{
    public class BattleStep : TestStep
    {
        private readonly bool _waitForTutorialPopup;

        public BattleStep()
            : this(false)
        {
        }

        public BattleStep(bool waitForTutorialPopup)
        {
            _waitForTutorialPopup = waitForTutorialPopup;
        }

        protected override IEnumerator InternalExecute()
        {
            // Captured before any waiting so WaitBattleResultPopup can compare it with the level
            // after rewards are applied.
            var startLevel = PlayerData.PlayerLevel;
            if (_waitForTutorialPopup)
            {
                yield return AddSubStep(new WaitForTutorialPopupShow());
                yield return AddSubStep(new ClickButtonStep("UI/BattleUI/BattleHealthMeter"));
            }

            yield return AddSubStep(new WaitForEvent<BattleRewardEvent>());

            yield return AddSubStep(new WaitBattleResultPopup(startLevel));
            yield return AddSubStep(new ClickButtonStep("BattleResult/Bg/Mask/Contain/CanvasGroup/OkButton"));

            yield return AddSubStep(new WaitForDoorsStep().SetTimeout(15f));
            yield return new WaitFrames(3);
        }

        private class WaitBattleResultPopup : TestStep
        {
            private readonly int _startLevel;

            public WaitBattleResultPopup(int startLevel)
            {
                _startLevel = startLevel;
                SetTimeout(10f);
            }

            protected override IEnumerator InternalExecute()
            {
                yield return new WaitWhile(() => NonPersistentSingleton<BattleResultPopup>.Instance == null);

                var endLevel = PlayerData.PlayerLevel;
                if (endLevel > _startLevel)
                {
                    // Counts only blueprints unlocked at exactly the new level: going from level 4
                    // to 5 expects one unlock popup per visible blueprint with requiredLevel 5,
                    // and levels skipped in between are not counted.
                    var blueprints = BlueprintDatabase.VisibleForPurchaseBlueprints.Count(a => a.requiredLevel == endLevel);

                    yield return AddSubStep(new WaitForPopupHide<TimeoutPopup>("LevelUpPopup"));

                    for (var i = 0; i < blueprints; i++)
                    {
                        yield return AddSubStep(new BlueprintUnlockPopupStep());
                    }
                }

                // Finishes only once the popup reports it can be escaped, so the OK click that
                // follows in the caller lands on a ready window.
                yield return new WaitUntil(() => BattleResultPopup.isReadyToEscapeWindow);
            }
        }
    }
}
