/*
 * Runs a screen-covering door transition shared through a singleton: closing shows a random
 * localized tip, optionally loads another scene, and opening reveals the screen again. Animator
 * events move the state through OnStartOpening, OnEndOpening and OnEndClosing. Scene loads are
 * bracketed by begin and end events on the EventManager, and a slot index can be handed across a
 * scene change for TryToOpenSlot to return once.
 */
using System.Collections;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

namespace UI
{
	public class Doors : BehaviourSingleton<Doors>
	{
		[SerializeField] private Text _text;
		[SerializeField] private Animator _animator;
		[SerializeField] private Canvas _canvas;

		private string[] _tips;

		private SceneName _oldScene;
		private SceneName _newScene;
		private System.Action _callback;

		private bool _shuffleToSlot;
		private int _slotToShuffle;

		private DoorState _state = DoorState.Open;

		/// <summary>
		/// Door was closed
		/// </summary>
		public bool IsClosed => _state == DoorState.Closed;

		/// <summary>
		/// Door was open
		/// </summary>
		public bool IsOpen => _state == DoorState.Open;

		private enum DoorState
		{
			Opening,
			VisualOpening,
			Open,
			Closing,
			Closed,
		}

		protected override void Awake()
		{
			base.Awake();

			// Tip keys are numbered from 1, so entry i-1 holds %TIP_i%.
			_tips = new string[83];
			for (var i = 1; i <= _tips.Length; i++)
				_tips[i-1] = $"%TIP_{i}%";
		}

		/// <summary>
		/// Change scene, open slot later
		/// </summary>
		/// <param name="sceneName">Scene Name</param>
		/// <param name="slot">Slot to open after</param>
		public void CloseChangeAndOpenSlot(SceneName sceneName, int slot)
		{
			CloseAndChangeScene(sceneName);
			// Set after Close is started; read later, once, through TryToOpenSlot.
			_shuffleToSlot = true;
			_slotToShuffle = slot;
		}

		public void CloseAndChangeScene(SceneName sceneName, System.Action onCloseCallback = null) => Close(sceneName, onCloseCallback);

		public void Close(System.Action callback = null) => Close(SceneName.None, callback);

		private void Close(SceneName newScene, System.Action callback)
		{
			// A second Close while already closing keeps the first callback.
			if (_state != DoorState.Closing)
				_callback = callback;
			// The previously requested scene becomes the "old" scene reported in the change
			// events.
			_oldScene = _newScene;
			_newScene = newScene;
			Debug.Log($"Change scene from {_oldScene} to {_newScene}");

			_canvas.enabled = true;
			// A new tip is chosen only when closing starts from fully open, so the text does not
			// change mid-transition.
			if (_state == DoorState.Open && BehaviourSingleton<Localizer>.Instance != null)
				_text.text = BehaviourSingleton<Localizer>.Instance.Convert(_tips.GetRandomItem());
			switch (_state)
			{
				case DoorState.Opening:
				case DoorState.Open:
				case DoorState.VisualOpening:
					_state = DoorState.Closing;
					_animator.Play("DoorsClose");
					break;
				// Already closed: closing completes at once, running any scene change and the
				// callback without animation.
				case DoorState.Closed:
					OnEndClosing();
					break;
			}
		}

		public void Open()
		{
			switch (_state)
			{
				// Opening during a close finishes the close first, so its pending scene change and
				// callback still run.
				case DoorState.Closing:
					OnEndClosing();
					break;
			}
                if (_state != DoorState.Open)
                {
                    _state = DoorState.Opening;
                    _animator.Play("DoorsOpen");
                }
		}

		public void OnStartOpening()
		{
			_state = DoorState.VisualOpening;
		}

		/// <summary>
		/// Called by Animator event in the end of Open Animation
		/// </summary>
		public void OnEndOpening()
		{
			_state = DoorState.Open;
			// The canvas is hidden only once the doors are fully open.
			_canvas.enabled = false;
		}

		/// <summary>
		/// Called by Animator event in the end of Close Animation
		/// </summary>
		public void OnEndClosing()
		{
			BehaviourSingleton<PopupManager>.Instance.HideLoadPopup();
			_state = DoorState.Closed;
			// SceneName.None means close only, with no scene load.
			if (_newScene != SceneName.None)
				StartCoroutine(ChangeSceneRoutine(_newScene, _oldScene));
			_callback?.Invoke();
		}

		IEnumerator ChangeSceneRoutine(SceneName newScene, SceneName oldScene)
		{
			EventManager.Send(new BeginSceneChangingEvent(newScene, oldScene));
			// The begin event is sent before the asynchronous load and the end event after it
			// finishes.
			yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(newScene.ToString());
			EventManager.Send(new EndSceneChangingEvent(newScene, oldScene));
		}

		/// <summary>
		/// Returns the stored slot once, then -1 until CloseChangeAndOpenSlot sets it again.
		/// </summary>
		public int TryToOpenSlot()
		{
			if (_shuffleToSlot)
			{
				_shuffleToSlot = false;
				return _slotToShuffle;
			}
			return -1;
		}
	}

	public class BeginSceneChangingEvent : EventManager.IEvent
	{
		public SceneName OldScene { get; }
		public SceneName NewScene { get; }

		public BeginSceneChangingEvent(SceneName newScene, SceneName oldScene)
		{
			NewScene = newScene;
			OldScene = oldScene;
		}
	}

	public class EndSceneChangingEvent : EventManager.IEvent
	{
		public SceneName OldScene { get; }
		public SceneName NewScene { get; }

		public EndSceneChangingEvent(SceneName newScene, SceneName oldScene)
		{
			NewScene = newScene;
			OldScene = oldScene;
		}
	}
}
