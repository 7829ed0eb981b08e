/*
 * Two bot tests for trial ships, each queuing steps on Executor and then running them.
 * TestBuyTrialShip checks that the try button is not interactable at level 15, then at level 16
 * opens the trial popup and buys the ship. TestGoToBattleWithTrialEnded resets offers and trials,
 * starts a trial at level 3, fills the ship and plays a battle. It then buys from the special
 * offer and checks that battle cannot be started. The nested steps supply the server cheats, trial
 * cancellation, ship filling and battle-button checks for the second test.
 */
using Data;
using Extensions;
using IntegrationTests.Scenarios;
using IntegrationTests.Scenarios.Tutorial;
using IntegrationTests.Steps;
using NUnit.Framework;
using Server;
using Server.Request;
using ShipBuilding.Modules;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.TestTools;
using YieldInstructions;
using Zenject;
using Assert = NUnit.Framework.Assert;

namespace IntegrationTests
{
	public class TrialShipTests : BaseBotTest
	{
		private class ResetSpecialOffersStep : TestStep
		{
			/// <summary>
			/// Filled by Zenject field injection.
			/// </summary>
			[Inject]
			private ServerManager _serverManager;

			protected override System.Collections.IEnumerator InternalExecute()
			{
				_serverManager.CheatResetSpecialOffers();
				_serverManager.Send(new CheatResetShipTrialsRequest());
				// Fixed pause after the two server calls, since neither is awaited here.
				yield return new WaitForSeconds(4f);
			}
		}

		private class CancelTrialStep : TestStep
		{
			[Inject]
			private Shipyard _shipyard;

			protected override System.Collections.IEnumerator InternalExecute()
			{
				// Does nothing when the current slot is not a trial, so it can run whether or not
				// a trial is in progress.
				if (!_shipyard.CurrentSlotData.IsTrial)
				{
					yield break;
				}

				yield return AddSubStep(new ClickButtonStep("BottomNav/CancelTrialButton"));
				yield return AddSubStep(new ClickButtonStep("YesNoPopup(Clone)/Background/Buttons/YesButton"));
				yield return AddSubStep(new WaitForEvent<ShipsLoadedEvent>());
			}
		}

		private class FillShipStep : TestStep
		{
			protected override System.Collections.IEnumerator InternalExecute()
			{
				yield return AddSubStep(ScenarioCollection.ShipEditMode());
				yield return AddSubStep(new WaitFrames(10));
				// Fills the ship directly through BuildUi rather than by dragging modules, then
				// accepts the edit.
				UnityEngine.Object.FindObjectOfType<BuildUi>().FillShipWithRandomModules();
				yield return AddSubStep(new ClickButtonStep("BuildUI/EditButtonsPanel/Accept"));
				yield return AddSubStep(new WaitForLoadingPopupStep());
				yield return AddSubStep(new WaitFrames(1));
			}
		}

		private class VerifyInabilityToStartBattleStep : TestStep
		{
			protected override System.Collections.IEnumerator InternalExecute()
			{
				// Checks the battle button both before and after the doors finish, so it must stay
				// disabled once the menu settles.
				Assert.False(Doors.Instance.IsOpen, "door is open");
				Asserts.AssertNotInteractable("BottomNav/BattleButton").PerformAssert();
				yield return AddSubStep(new WaitForDoorsStep());
				Asserts.AssertNotInteractable("BottomNav/BattleButton").PerformAssert();
			}
		}

		/// <summary>
		/// The (Clone) suffix matches the name Unity gives instantiated prefabs, which these path
		/// lookups must use.
		/// </summary>
		private const string TryShipPopupName = "TryShipPopup(Clone)";
		private const string SpecialOfferPopupName = "SpecialOfferPopup(Clone)";

		[UnityTest]
		[Timeout(500000000)]
		public System.Collections.IEnumerator TestBuyTrialShip()
		{
			Executor.Append(
				new TutorialScenario(),
				new SetLevelStep(15),
				new WaitSeconds(2.0f),
				new CloseAllPopupsStep(),
				new ClickButtonStep("TryShipButton")
					.AddPostAsserts(Asserts.AssertNotInteractable($"{TryShipPopupName}/Window/TryButton")),
				new ClickButtonStep($"{TryShipPopupName}/CloseButton"),
				new SetLevelStep(16),
				new CloseAllPopupsStep(),
				new ClickButtonStep("TryShipButton"),
				new ClickButtonStep("BuyButton"),
				new ClickButtonStep("ReplacePopup(Clone)/Background/Ok"),
				new WaitForEvent<ShipsLoadedEvent>(),
				new WaitSeconds(20f)
			);

			yield return Execute();
		}

		[UnityTest]
		[Timeout(500000000)]
		public System.Collections.IEnumerator TestGoToBattleWithTrialEnded()
		{
			Executor.Append(
				new WaitSceneTestStep(SceneName.PlayerMenu, true).SetTimeout(45)
				, new SetLevelStep(2)
				, new ResetSpecialOffersStep() // fresh start
				, new CancelTrialStep() // finish trial if it's in progress
				, new SetLevelStep(3) // trial should be available now
				, new WaitSeconds(5f) // wait trial available
				, new ClickCenterStep() //close shop popup
				, new WaitFrames(2)
				, new ClickButtonStep($"{SpecialOfferPopupName}/Content/DescriptionAndControls/Reward/MainRewardRawImage/ShipProperties/TryShipButtonWrapper/TryShipButton")
				, new ClickButtonStep("ReplaceByTrialPopup(Clone)/Background/Buttons/Ok")
				, new WaitForEvent<ShipsLoadedEvent>()
				, new WaitForDoorsStep()
				, new FillShipStep() //fill current ship with random modules
				, ScenarioCollection.RunSingleBattle()
				, new ClickButtonStep("YesNoPopup(Clone)/Background/Buttons/YesButton"), //exit battle and do not save results
				new WaitFrames(2),
				new ClickCenterStep(), //close appeared popup, e.g. level up
				new WaitFrames(10),
				new ClickButtonStep($"{SpecialOfferPopupName}/Content/DescriptionAndControls/BuyButtonWrapper/BuyButton") //purchase trial ship
				,
				new VerifyInabilityToStartBattleStep());

			yield return Execute();
		}
	}
}
