/*
 * Component that, on Start, runs the tutorial scenario through a TestExecutor with a minimal time
 * scale of 3, as a coroutine named "RoboTest".
 */
using System.Collections;
using IntegrationTests.Scenarios.Tutorial;
using UnityEngine;
using Utils;

namespace IntegrationTests
{
	public class RoboHelper : MonoBehaviour
	{
		private void Start()
		{
			CoroutineRunner.Run(TestCoroutine(), "RoboTest");
		}

		private IEnumerator TestCoroutine()
		{
			var executor = TestExecutor.Create()
				.SetMinTimeScale(3f)
				.Append(new TutorialScenario());

			yield return executor.Execute();
		}
	}
}
