/*
 * Places a count label at a local position and rescales it whenever the main camera's orthographic
 * size changes, so it keeps a steady size on screen.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ShipBuilding
{
	public class SupportCanvas : MonoBehaviour
	{
		[SerializeField] 
		private Text _text;
		[SerializeField]
		private float _refSize = 15f;

		private Transform _transform;

		private Camera _camera;
		private float _prevSize;

		private void Awake()
		{
			_transform = GetComponent<Transform>();
			_camera = Camera.main;
		}

		private void Update()
		{
			// _prevSize starts at 0, so the first Update applies a scale unless the camera size is
			// 0.
			if (_prevSize == _camera.orthographicSize)
				return;

			_prevSize = _camera.orthographicSize;
			// Scale is 1 at the reference size; e.g. camera size 30 with _refSize 15 gives a scale
			// of 2.
			var scale = _prevSize / _refSize;
			_transform.localScale = new Vector3(scale, scale, 1f);
		}

		internal void Init(Vector3 position, int count) 
		{
			Init(position);
			_text.text = $"x{count}";
		}
		
		internal void Init(Vector3 position)
		{
			// The transform is fetched here in case Init runs before Awake has cached it.
			if (_transform == null)
				_transform = GetComponent<Transform>();

			_transform.localPosition = position;
		}
	}
}
