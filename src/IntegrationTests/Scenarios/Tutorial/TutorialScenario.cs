/*
 * Full tutorial run. A conditional step handles the intro scene. The run then buys and edits the
 * first ship, fights tutorial battles, researches and fits a Ballistic1x2 module, buys a second
 * ship, enters a name and finally unlocks a yard slot. SetUp first ensures the stored device name
 * carries the bot prefix. SkipTermsOfUse marks the terms as accepted through the injected player
 * data.
 */
using System.Collections;
using Data;
using IntegrationTests.Finders;
using IntegrationTests.Steps;
using UI.TechTree;
using UnityEngine;
using YieldInstructions;


namespace IntegrationTests.Scenarios.Tutorial
{
    public class TutorialScenario : Scenario
    {
        public TutorialScenario() : base()
        {
            // Steps run strictly in this order; the Ballistic1x2 module is bought in the tech tree
            // before the edit that drags it onto cell (1, 2).
            Append(
                new ConditionalTestStep(SceneName.IntroScene, new SkipTermsOfUse(), new WaitSceneTestStep(SceneName.IntroScene).SetTimeout(30), new ClickButtonStep("Canvas/GuestLogin")),
                new WaitSceneTestStep(SceneName.PlayerMenu).SetTimeout(30),
                new BuyFirstShipScenario(),
                new EditFirstShipScenario(),
                ScenarioCollection.RunTutorialBattle(),
                new ClickButtonStep("MainBar/Research"),
                new WaitFrames(3),
                new ClickMonoWithButtonStep<TechTreeButton>(Finder.TechTreeButton("Ballistic1x2")),
                new ClickButtonStep("StructuralFrame/ControlPanel/BuyButton"),
                new WaitFrames(3),
                new ClickButtonStep("MainBar/Shipyard"),
                ScenarioCollection.ShipEditMode(),
                new DragDropModule(Finder.ModuleButton("Ballistic1x2"), Finder.ShipCell(1, 2)),
                new ClickButtonStep("BuildUI/EditButtonsPanel/Accept"),
                new WaitForLoadingPopupStep(),
                new WaitFrames(3),
                ScenarioCollection.RunTutorialBattle(),
                new BuySecondShipScenario(),
                ScenarioCollection.RunTutorialBattle(),
                new NamePromptScenario(),
                new WaitSceneTestStep(SceneName.PlayerMenu),
                new WaitSeconds(0.5f),
                new ClickCenterStep(),
                new ClickCenterStep(),
                new ClickCenterStep(),
                new ClickCenterStep(),
                new WaitSeconds(0.5f),
                new ClickButtonStep("YardUI/YardSideNavigation/RightArrow"),
                new WaitSeconds(0.5f),
                new ClickButtonStep("YardUI/UnlockSlotButton"),
                new WaitForPopupAndDoorsStep(),
                new ClickCenterStep(),
                new WaitFrames(3)
            );
        }

        public override void SetUp()
        {
            var deviceName = PlayerPrefs.GetString(@"device");

            // A new name is generated when none is stored or when it lacks the BotDevice prefix,
            // so a non-bot device name is replaced and an existing bot name is kept between runs.
            if (string.IsNullOrEmpty(deviceName) || !deviceName.StartsWith(BaseBotTest.BotDevice))
            {
                PlayerPrefs.SetString(@"device", BaseBotTest.GenerateBotName());
                // PlayerPrefs.Save writes the preference to disk immediately, instead of waiting
                // for the application to quit.
                PlayerPrefs.Save();
            }
        }

        public class SkipTermsOfUse : TestStep
        {
            /// <summary>
            /// Filled by Zenject injection; InternalExecute dereferences it, so the step must be
            /// injected before it runs.
            /// </summary>
            [Zenject.Inject]
            private PlayerData _playerData;


            protected override IEnumerator InternalExecute()
            {
                _playerData.TermsOfUseVersion = 1;
                // After the terms version is set, any popups that are open are closed as a
                // sub-step.
                yield return AddSubStep(new CloseAllPopupsStep());
            }
        }
    }
}
