/*
 * Debug overlay that shows the TestInputModule pointer data every frame: position and delta, the
 * objects pressed, entered and dragged, and whether a module is being dragged. When tracking is
 * on, AddFrameLine records lines in circular buffers of capacity 60 and merges consecutive
 * identical lines into one entry with a frame range. The overlay is a singleton loaded from
 * Resources and kept across scenes. Show, Hide and SwitchInteractable toggle the canvas and its
 * raycast blocking.
 */
using System;
using System.Text;
using Extensions;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Object = UnityEngine.Object;

namespace IntegrationTests
{
	public class TestCanvas : MonoBehaviour
	{
		[SerializeField]
		private Text _currentPositionText;

		[SerializeField]
		private Text _trackPositionText;

		[SerializeField]
		private ScrollRect _trackPositionRect;

		[SerializeField]
		private Button _trackPositionButton;

		[SerializeField]
		private Text _currentPointerText;

		[SerializeField]
		private Text _trackPointerText;

		[SerializeField]
		private ScrollRect _trackPointerRect;

		[SerializeField]
		private Button _trackPointerButton;

		[SerializeField]
		private Canvas _canvas;

		[SerializeField]
		private CanvasGroup _canvasGroup;

		/// <summary>
		/// Frames during which a tracked line stayed the same; prints e.g. "[120-135]", or "[120]"
		/// when start equals end.
		/// </summary>
		private class FrameData
		{
			public int Start;
			public int End;

			public override string ToString()
			{
				return Start != End ? $"[{Start}-{End}]" : $"[{Start}]";
			}
		}

		/// <summary>
		/// The lines and frames buffers of each panel are pushed together, so index i in one
		/// belongs to index i in the other.
		/// </summary>
		private const int FrameLimit = 60;
		private readonly CircularBuffer<FrameData> _framesPosition = new CircularBuffer<FrameData>(FrameLimit);
		private readonly CircularBuffer<string> _linesPosition = new CircularBuffer<string>(FrameLimit);

		private readonly CircularBuffer<FrameData> _framesPointer = new CircularBuffer<FrameData>(FrameLimit);
		private readonly CircularBuffer<string> _linesPointer = new CircularBuffer<string>(FrameLimit);

		private bool _trackPosition;

		public bool TrackPosition
		{
			get { return _trackPosition; }
			set
			{
				// The label changes only on a real change and names the action the next click will
				// perform.
				if (_trackPosition != value)
				{
					_trackPosition = value;
					_trackPositionButton.GetComponentInChildren<Text>().text = value ? "Untrack" : "Track";
				}
			}
		}

		private bool _trackPointer;

		public bool TrackPointer
		{
			get { return _trackPointer; }
			set
			{
				if (_trackPointer != value)
				{
					_trackPointer = value;
					_trackPointerButton.GetComponentInChildren<Text>().text = value ? "Untrack" : "Track";
				}
			}
		}

		private static TestCanvas _instance;

		public static TestCanvas Instance
		{
			get
			{
				if (_instance == null)
				{
					// On first access, loads the "TestCanvas" prefab from a Resources folder and
					// keeps it across scene loads.
					_instance = Instantiate(Resources.Load<TestCanvas>(nameof(TestCanvas)));
					_instance.name = nameof(TestCanvas);
					DontDestroyOnLoad(_instance);
				}

				return _instance;
			}
		}

		private bool IsVisible
		{
			get => _canvas.enabled;
			set
			{
				if (_canvas.enabled != value)
				{
					_canvas.enabled = value;
				}
			}
		}

		/// <summary>
		/// When true, the canvas group blocks raycasts, so the overlay catches clicks. When false,
		/// clicks pass through to the UI below.
		/// </summary>
		public bool IsInteractable
		{
			get { return _canvasGroup.blocksRaycasts; }
			set { _canvasGroup.blocksRaycasts = value; }
		}

		private void Awake()
		{
			_trackPositionButton.onClick.AddListener(() => { TrackPosition = !TrackPosition; });
			_trackPointerButton.onClick.AddListener(() => { TrackPointer = !TrackPointer; });
		}

		public void Show()
		{
			IsVisible = true;
		}

		public void Hide()
		{
			IsVisible = false;
		}

		public void SwitchVisibility()
		{
			IsVisible = !IsVisible;
		}

		public void SwitchInteractable()
		{
			IsInteractable = !IsInteractable;
		}

		/// <summary>
		/// Empties only the two history Text fields. The buffers are untouched, and AddFrameLine
		/// writes the text from them again on the next tracked frame.
		/// </summary>
		public void Clear()
		{
			_trackPointerText.text = string.Empty;
			_trackPositionText.text = string.Empty;
		}

		private string GetPointer(PointerEventData data)
		{
			var sb = new StringBuilder();
			sb.AppendLine($"Press: {data.pointerPress.GetNameSafe()}");
			sb.AppendLine($"Enter: {data.pointerEnter.GetNameSafe()}");
			sb.AppendLine($"Drag: {data.pointerDrag.GetNameSafe()}");
			sb.Append("IsDragMod: " + ModuleUIHandler.Instance.IsDraggingModule);

			return sb.ToString();
		}

		private void Update()
		{
			if (!IsVisible)
			{
				return;
			}

			// Read on every visible frame, because the current-state labels update even when
			// tracking is off.
			var pointerData = TestInputModule.Instance.GetMState().buttonData;

			var currentPosition = $"delta: {pointerData.delta}{Environment.NewLine}" +
			                      $"Pos {pointerData.position}";

			if (TrackPosition)
			{
				AddFrameLine(currentPosition, _trackPositionText, _linesPosition, _framesPosition, _trackPositionRect);
			}

			_currentPositionText.text = $"{currentPosition}{Environment.NewLine}Cursor: {Cursor.lockState}";

			var currentPointer = GetPointer(pointerData);

			if (TrackPointer)
			{
				AddFrameLine($"{currentPointer}{Environment.NewLine}", _trackPointerText, _linesPointer, _framesPointer, _trackPointerRect);
			}

			_currentPointerText.text = currentPointer;

			// Rebuilds the layout immediately, but only when a history text may have changed this
			// frame.
			if (TrackPointer || TrackPosition)
			{
				LayoutRebuilder.ForceRebuildLayoutImmediate(_canvas.GetComponent<RectTransform>());
			}
		}

		private void AddFrameLine(string input, Text outputText, CircularBuffer<string> lines, CircularBuffer<FrameData> frames, ScrollRect rect)
		{
			// Example: a line unchanged from frame 100 to 104 that appears again at frame 105
			// turns its entry into [100-105] instead of adding a new line.
			if (lines.Size > 0 && lines.Back() == input)
			{
				frames.Back().End = Time.frameCount;
			}
			else
			{
				var frame = Time.frameCount;
				frames.PushBack(new FrameData {Start = frame, End = frame});
				lines.PushBack(input);
			}

			var finalText = new StringBuilder(frames.Size);
			for (int i = 0; i < frames.Size; i++)
			{
				finalText.Append(frames[i]);
				finalText.Append(": ");
				finalText.AppendLine(lines[i]);
			}

			outputText.text = finalText.ToString();

			// Scrolls to the bottom so the newest entry is visible.
			rect.verticalNormalizedPosition = 0f;
		}
	}
}
