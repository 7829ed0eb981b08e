/*
 * Forwards every IInput call to a replaceable provider so the input source can be swapped at
 * runtime. The injected parameterless constructor starts with NativeInput.
 */
using UnityEngine;
using Zenject;

namespace IO
{
	public class InputAdapter : IInput
	{
		IInput _provider;

		#region Constructors
		public InputAdapter(IInput provider)
		{
			SetProvider(provider);
		}

		[Inject]
		public InputAdapter() : this(new NativeInput()) { }
		#endregion

		/// <summary>
		/// Given another InputAdapter, this copies that adapter's current provider instead of
		/// wrapping it, so adapters never chain. Later changes to the other adapter are not
		/// followed.
		/// </summary>
		public void SetProvider(IInput provider)
		{
			if (provider is InputAdapter adapter)
			{
				_provider = adapter._provider;
			}
			else
			{
				_provider = provider;
			}
		}

		public bool GetMouseButton(int button)
		{
			return _provider.GetMouseButton(button);
		}

		public bool GetMouseButtonDown(int button)
		{
			return _provider.GetMouseButtonDown(button);
		}

		public bool GetMouseButtonUp(int button)
		{
			return _provider.GetMouseButtonUp(button);
		}

		public Touch GetTouch(int index)
		{
			return _provider.GetTouch(index);
		}

		public int touchCount => _provider.touchCount;
		public Vector2 mousePosition => _provider.mousePosition;
		public Vector2 mouseScrollDelta => _provider.mouseScrollDelta;
	}
}
