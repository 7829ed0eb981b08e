/*
 * Runs a queue of steps as one coroutine on a GameObject kept across scene loads. Callers get it
 * from Create, chain the Set and Append methods, then yield Execute. Execute swaps the game input
 * for a TestInput and sets up each TestStep with its index. It runs every queued enumerator in
 * order with a frame between them, then tears the steps down, resets the time scale and destroys
 * itself. While running, Update keeps Time.timeScale from falling below the requested minimum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IntegrationTests.Steps;
using IO;
using NUnit.Framework;
using UnityEngine;
using Utils;
using Zenject;
using Object = UnityEngine.Object;

namespace IntegrationTests
{
	public class TestExecutor : MonoBehaviour
	{
		private readonly List<IEnumerator> _steps = new List<IEnumerator>();
		private ITestLogger _logger = DefaultLogger.Instance;
		/// <summary>
		/// At -1, Update never raises the time scale, since a time scale is never negative.
		/// </summary>
		private float _minimalTimeScale = -1f;
		private bool _isRunning;
		private TestInput _testInput;

		private DiContainer Container => ProjectContext.Instance.Container;

		public static TestExecutor Create()
		{
			// Reuses an existing executor, so a second Create call appends to the same queue and
			// keeps its settings.
			var runner = FindObjectOfType<TestExecutor>();

			if (runner != null)
			{
				return runner;
			}

			var go = new GameObject(nameof(TestExecutor));
			DontDestroyOnLoad(go);
			return go.AddComponent<TestExecutor>();
		}

		private void SubstituteInput()
		{
			_testInput = EventSystemInstantiator.InstantiateTest();

			var container = Container;
			// The IInput binding must exist and be an InputAdapter, otherwise the test fails here.
			// The adapter then takes its input from _testInput.
			if (container.HasBinding<IInput>())
			{
				var input = container.Resolve<IInput>();
				Assert.IsInstanceOf<InputAdapter>(input, $"{nameof(TestExecutor)}: {nameof(IInput)} resolved as {input?.GetType()} instead of {nameof(InputAdapter)}");

				if (input is InputAdapter inputAdapter)
				{
					inputAdapter.SetProvider(_testInput);
				}
			}
			else
			{
				Assert.Fail($"{nameof(TestExecutor)}: {nameof(IInput)} is not installed");
			}
		}

		public TestExecutor SetMinTimeScale(float value)
		{
			_minimalTimeScale = value;
			return this;
		}

		public TestExecutor Append(params IEnumerator[] steps)
		{
			_steps.AddRange(steps);
			return this;
		}

		public TestExecutor Append(int frames)
		{
			_steps.Add(new YieldInstructions.WaitFrames(frames));
			return this;
		}

		public TestExecutor Append(float scaledSeconds)
		{
			_steps.Add(new YieldInstructions.WaitSeconds(scaledSeconds));
			return this;
		}

		public TestExecutor SetLogger(ITestLogger logger)
		{
			_logger = logger;
			return this;
		}

		private void SetUp()
		{
			SubstituteInput();

			var i = 0;
			// Only TestStep entries are set up and counted for the index. Wait instructions and
			// plain enumerators skip setup.
			foreach (var step in _steps.Where(x => x is TestStep).Cast<TestStep>())
			{
				step.Setup(null, i++, _testInput, _logger);
			}

			_isRunning = true;
			// TestInput ignores native input from here until TearDown.
			_testInput.IgnoreNativeInput = true;
		}

		private void TearDown()
		{
			_testInput.IgnoreNativeInput = false;

			_isRunning = false;
			foreach (var step in _steps.Where(x => x is TestStep).Cast<TestStep>())
			{
				step.TearDown();
			}

			Time.timeScale = 1f;
		}

		public IEnumerator Execute(Action onComplete = null, Action<Exception> onException = null)
		{
			SetUp();

			var startTime = Time.time;
			var startTimeUnscaled = Time.unscaledTime;

			// Without a handler, exceptions go to the Unity console.
			onException = onException ?? Debug.LogException;

			yield return null;
			yield return ListExtensions.SafeRun(InternalExecute(), onException);

			var endTime = Time.time;
			var endTimeUnscaled = Time.unscaledTime;
			var testTimeUnscaled = endTimeUnscaled - startTimeUnscaled;
			var testTime = endTime - startTime;

			TimeoutProvider.Instance.RemoveAll();

			TearDown();
			// Unity destroys the object at the end of the frame, so the log and callback below
			// still run. Create makes a new executor afterwards.
			Destroy(gameObject);

			_logger.Log($"{nameof(TestExecutor)}: completed in {StringUtil.TimeToString(testTime)} / [realtime: {StringUtil.TimeToString(testTimeUnscaled)}]");
			onComplete?.Invoke();
		}

		private IEnumerator InternalExecute()
		{
			yield return null;

			foreach (var step in _steps)
			{
				// Each step is injected from the project container right before it runs, not when
				// it is appended.
				Container.Inject(step);
				yield return step;
				yield return null;
			}
		}

		private void Update()
		{
			// Only raises the scale. A higher scale set elsewhere is left as it is.
			if (_isRunning && Time.timeScale < _minimalTimeScale)
			{
				Time.timeScale = _minimalTimeScale;
			}
		}
	}
}
