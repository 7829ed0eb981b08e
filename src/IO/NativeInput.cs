/*
 * Implements IInput by passing each call straight to Unity's legacy Input class, giving the live
 * device state that InputAdapter uses by default.
 */
using UnityEngine;

namespace IO
{
	public class NativeInput : IInput
	{
		public bool GetMouseButton(int button)
		{
			return Input.GetMouseButton(button);
		}
		
		public bool GetMouseButtonDown(int button)
		{
			return Input.GetMouseButtonDown(button);
		}

		public bool GetMouseButtonUp(int button)
		{
			return Input.GetMouseButtonUp(button);
		}

		public int touchCount => Input.touchCount;
		
		/// <summary>
		/// The index must be below touchCount; Unity's Input.GetTouch rejects other values.
		/// </summary>
		public Touch GetTouch(int index)
		{
			return Input.GetTouch(index);
		}

		public Vector2 mousePosition => Input.mousePosition;
		public Vector2 mouseScrollDelta => Input.mouseScrollDelta;
	}
}
