/*
 * Runs the whole tutorial scenario as a single bot test, queued on Executor and then executed.
 */
using IntegrationTests.Scenarios.Tutorial;
using NUnit.Framework;
using UnityEngine.TestTools;

namespace IntegrationTests
{
	public class TutorialTest : BaseBotTest
	{
		[UnityTest]
		[Timeout(500000000)]
		public System.Collections.IEnumerator Test()
		{
			Executor.Append(
				new TutorialScenario()
			);

			yield return Execute();
		}
	}
}
