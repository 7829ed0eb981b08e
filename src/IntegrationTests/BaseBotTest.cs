/*
 * Base class for NUnit bot tests. Each SetUp builds the shared TestExecutor, which loads the
 * shipyard scene and then runs Check. Subclasses append more steps to Executor and yield Execute.
 * TearDown restores the time scale, releases the test input and destroys the executor.
 */
using System;
using System.Collections;
using System.Linq;
using IntegrationTests.Scenarios.Tutorial;
using IntegrationTests.Steps;
using IO;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.TestTools;
using Zenject;

namespace IntegrationTests
{
	public class BaseBotTest
	{
		public const string BotDevice = "bot#";

		protected TestExecutor Executor;

		public static string GenerateBotName()
		{
			var r = new System.Random((int) DateTime.Now.Ticks);
			// Appends 12 random values in 0..15 as uppercase hex digits. The seed is Ticks cut to
			// an int, so two calls in the same tick produce the same name.
			var hex = Enumerable.Repeat(0, 12).Aggregate(string.Empty, (s, i) => $"{s}{r.Next(16):X}");
			return $"{BotDevice}{hex}";
		}

		[SetUp]
		public virtual void SetUp()
		{
			// The executor keeps time running at least twice as fast as normal. Check is appended
			// as an enumerator, so it runs after the scene-load step finishes.
			Executor = TestExecutor.Create()
				.SetMinTimeScale(2f)
				.Append(new LoadSceneTestStep(SceneName.LoadShipyard))
				.Append(Check());
		}

		[TearDown]
		public virtual void TearDown()
		{
			// The executor resets the time scale only when Execute runs to its end, so this line
			// covers tests that stop earlier.
			Time.timeScale = 1f;

			if (TestInput.Instance != null)
			{
				TestInput.Instance.Release();
			}

			if (Executor != null)
			{
				GameObject.Destroy(Executor);
			}
		}

		protected IEnumerator Execute()
		{
			yield return Executor.Execute();
		}

		protected virtual IEnumerator Check()
		{
			yield return null; // to avoid triggering before Zenject init
            
			var input = ProjectContext.Instance.Container.Resolve<IInput>();
			Assert.IsInstanceOf<InputAdapter>(input);
			Assert.IsNotInstanceOf<NativeInput>(input);

			// Together these asserts require exactly one input module and exactly one EventSystem
			// in the scene, and that EventSystem's active module must be TestInputModule. This
			// ensures the UI receives simulated input.
			Assert.IsTrue(UnityEngine.Object.FindObjectOfType<TestInputModule>() != null, "TestInputModule not found!");

			var inputs = UnityEngine.Object.FindObjectsOfType<BaseInputModule>();
			Assert.IsNotEmpty(inputs);
			Assert.IsTrue(inputs.Length == 1, "More than one input modules");

			var systems = UnityEngine.Object.FindObjectsOfType<EventSystem>();
			Assert.IsNotEmpty(systems);
			Assert.IsTrue(systems.Length == 1, "More than one event systems");
			Assert.IsInstanceOf<TestInputModule>(systems.First().currentInputModule);


			yield return null;
		}
	}
}
