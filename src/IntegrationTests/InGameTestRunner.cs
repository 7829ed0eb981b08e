/*
 * In-game panel that lists the scenarios from _availableTests and runs a clicked one through a new
 * TestExecutor. The test's log goes into a scrolling stack of Text blocks. The State field guards
 * the panel: Show and Hide do nothing while a test is Running, so the executor callbacks first set
 * it to Hidden and then call Show to bring the panel back. The nested Logger writes into Text
 * blocks from TextSupplier and starts a new block once its character budget is used up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IntegrationTests.Scenarios;
using IntegrationTests.Steps;
using JetBrains.Annotations;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Object = UnityEngine.Object;

namespace IntegrationTests
{
	public class InGameTestRunner : MonoBehaviour, IEscapeHandler
	{
		private enum State
		{
			Hidden,
			Visible,
			Running
		}

		/// <summary>
		/// Sends each message to both the Unity console and the panel. _currentCharCount holds the
		/// characters written into the current Text block.
		/// </summary>
		private class Logger : ITestLogger
		{
			private readonly TextSupplier _textSupplier;
			private readonly long _charCountLimit;
			private long _currentCharCount;

			public Logger(TextSupplier textSupplier, long charCountLimit = 1000L)
			{
				_textSupplier = textSupplier;
				_charCountLimit = charCountLimit;
			}

			public void Log(string message)
			{
				Debug.LogWarning(message);
				LogMessage(message);
			}

			public void LogException(Exception exception)
			{
				Debug.LogException(exception);
				LogMessage(exception.ToString());
			}

			private void LogMessage(string message)
			{
				// A single message longer than the whole limit throws instead of being split. The
				// count uses the raw message length, not the formatted line with its time prefix.
				if (message.Length > _charCountLimit)
				{
					throw new ArgumentException($"Message length ({message.Length}) exceed limit ({_charCountLimit})");
				}

				_currentCharCount += message.Length;

				bool isNewBlock;
				// Example with limit 1000: a block holding 600 chars plus a 500-char message gives
				// 1100. A new Text is started, and the count restarts at 500.
				if (_currentCharCount > _charCountLimit)
				{
					isNewBlock = true;
					_currentCharCount = message.Length;
				}
				else
				{
					isNewBlock = false;
				}

				_textSupplier.GetText(isNewBlock).text += FormatMessage(message);
			}
		}

		/// <summary>
		/// Each entry is a factory, so every click builds a fresh step. Awake also calls each
		/// factory once, only to read the step's Name.
		/// </summary>
		private readonly List<Func<TestStep>> _availableTests = new List<Func<TestStep>>
		{
			() => new Scenarios.Tutorial.TutorialScenario(),
			ScenarioCollection.RunSingleBattle,
			() => ScenarioCollection.RunBattles(5)
		};

		[SerializeField]
		private Canvas _canvas;

		[SerializeField]
		private InputField _inputField;

		[SerializeField]
		private InGameTestLine _linePrefab;

		[SerializeField]
		private RectTransform _testContainer;

		[SerializeField]
		private GameObject _toggleButton;

		[SerializeField]
		private ScrollRect _scrollRect;

		[SerializeField]
		private GameObject[] _deactivate;

		[SerializeField]
		private long _charCountLimit = 10000L;

		[SerializeField]
		private Text _outputTextPrefab;

		[SerializeField]
		private Transform _outputTransform;

		private State _state;
		private TextSupplier _textSupplier;
		/// <summary>
		/// Falls back to 1 when the field does not parse and clamps parsed values to at least 0.1,
		/// e.g. "0" gives 0.1 and "4" gives 4.
		/// </summary>
		private float MinTimeScale => !float.TryParse(_inputField.text, out var value) ? 1f : Mathf.Max(0.1f, value);

		private static string FormatMessage(string message)
		{
			return $"<color=#FAFABA>{DateTime.Now:HH:mm:ss}</color> [{Time.frameCount}] {message}{Environment.NewLine}";
		}

		private void Awake()
		{
			Hide();

			_inputField.text = 4.ToString();

			_textSupplier = new TextSupplier(_outputTextPrefab, _outputTransform);

			foreach (var testStepGetter in _availableTests)
			{
				var line = Instantiate(_linePrefab);
				line.gameObject.SetActive(true);
				// The foreach variable is captured per iteration in C# 5 and later, so each row
				// runs its own factory.
				line.Setup(_testContainer, testStepGetter().Name, () => { OnTestLineClick(testStepGetter); });
			}
		}

		private void Show()
		{
			if (_state == State.Running)
			{
				return;
			}

			_state = State.Visible;
			_canvas.enabled = true;
			_toggleButton.SetActive(true);

			foreach (var o in _deactivate)
			{
				o.SetActive(true);
			}
		}

		private void Hide()
		{
			if (_state == State.Running)
			{
				return;
			}

			_state = State.Hidden;
			_canvas.enabled = false;
			// The toggle button stays active while hidden so the panel can be opened again.
			_toggleButton.SetActive(true);

			foreach (var o in _deactivate)
			{
				o.SetActive(false);
			}
		}

		[UsedImplicitly]
		public void ToggleState()
		{
			switch (_state)
			{
				case State.Running:
					break;
				case State.Hidden:
					Show();
					break;
				case State.Visible:
					Hide();
					break;
			}
		}

		private void OnTestLineClick(Func<TestStep> testStepGetter)
		{
			var step = testStepGetter();
			CoroutineRunner.Run(TestCoroutine(step), step.Name);
		}

		private IEnumerator TestCoroutine(TestStep step)
		{
			_textSupplier.Clear();
			var logger = new Logger(_textSupplier, _charCountLimit);

			Hide();
			// Hide switches the toggle button back on, so it is switched off here for the duration
			// of the run.
			_toggleButton.SetActive(false);

			// Set after Hide, because Hide returns early when the state is already Running.
			_state = State.Running;

			var testName = step.Name;
			var executor = TestExecutor.Create()
				.SetMinTimeScale(MinTimeScale)
				.SetLogger(logger)
				.Append(step);

			logger.Log($"{testName} started!");
			yield return executor.Execute(
				() =>
				{
					logger.Log($"{testName} completed!");

					// Show returns early while Running, so the state must leave Running before the
					// call.
					_state = State.Hidden;
					Show();

				},
				exception =>
				{
					logger.Log($"{testName} threw an exception:");
					logger.LogException(exception);
					_state = State.Hidden;
					Show();
				});
			// Waits two frames after the run before scrolling to the bottom of the log.
			yield return null;
			yield return null;
			_scrollRect.verticalNormalizedPosition = 0f;
		}

		/// <summary>
		/// Returns true, consuming the key, only when the panel is Visible. Hidden or Running
		/// leaves escape to other handlers.
		/// </summary>
		public bool OnEscapePressed()
		{
			if (_state == State.Visible)
			{
				Hide();
				return true;
			}

			return false;
		}

		bool IEscapeHandler.isActiveAndEnabled => isActiveAndEnabled;

		/// <summary>
		/// Owns the Text blocks it instantiates under _parent. GetText returns the last block, or
		/// creates one when the list is empty or a new block is asked for.
		/// </summary>
		private class TextSupplier
		{
			private readonly Text _textPrefab;
			private readonly Transform _parent;
			private readonly List<Text> _textList = new List<Text>();

			public TextSupplier(Text textPrefab, Transform parent)
			{
				_textPrefab = textPrefab;
				_parent = parent;
			}

			public void Clear()
			{
				foreach (var t in _textList)
				{
					// Unity's null check skips Text objects already destroyed elsewhere.
					if (t != null)
					{
						Destroy(t.gameObject);
					}
				}

				_textList.Clear();
			}

			public Text GetText(bool @new = false)
			{
				if (_textList.IsEmpty() || @new)
				{
					return AddText();
				}

				return _textList.Last();
			}

			private Text AddText()
			{
				var text = Instantiate(_textPrefab, _parent, false);
				text.gameObject.SetActive(true);
				_textList.Add(text);
				return text;
			}
		}
	}
}
