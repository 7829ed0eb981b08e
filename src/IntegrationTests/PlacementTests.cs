/*
 * Bot test that plays the tutorial, sets level 9, opens the corvette category and presses buy. It
 * then checks that clicking the popup's Ok logs the placement "firstTimeNotEnoughCredits".
 * AssertPlacementStep listens to Unity's log while its inner step runs and compares the captured
 * id afterwards.
 */
using System.Collections;
using IntegrationTests.Scenarios;
using IntegrationTests.Scenarios.Tutorial;
using IntegrationTests.Steps;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace IntegrationTests
{
	public class PlacementTests : BaseBotTest
	{
		[UnityTest]
		[Timeout(500000000)]
		public IEnumerator TestNotEnoughSoft()
		{
			Executor.Append(new TutorialScenario());
			Executor.Append(new SetLevelStep(9));
			Executor.Append(new OpenShipCategoryScenario(Data.ShipClass.Corvette));
			Executor.Append(new ClickButtonStep("BuyUI/NormalState/BuyButton", true));
			Executor.Append(new AssertPlacementStep("firstTimeNotEnoughCredits",
				new ClickButtonStep("ReplacePopup(Clone)/Background/Ok", true)));

			yield return Execute();
		}

		private class AssertPlacementStep : TestStep
		{
			private readonly string _placementId;
			private readonly TestStep _step;
			private string _loggedPlacementId;

			public AssertPlacementStep(string placementId, TestStep step)
			{
				_placementId = placementId;
				_step = step;
			}

			protected override IEnumerator InternalExecute()
			{
				// The handler is attached only while the inner step runs, so log lines before or
				// after it are not matched.
				Application.logMessageReceived += OnLogMessageReceived;
				yield return AddSubStep(_step);
				Application.logMessageReceived -= OnLogMessageReceived;

				// If no matching line was logged, _loggedPlacementId stays null and this assertion
				// fails.
				Assert.AreEqual(_placementId, _loggedPlacementId);
			}

			private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
			{
				// The whole log message must match exactly, e.g. "show placement:
				// firstTimeNotEnoughCredits".
				if (condition == $"show placement: {_placementId}")
				{
					_loggedPlacementId = _placementId;
				}
			}
		}
	}
}
