/*
 * Camera for showing a ship, drawn above cameras at its original depth, which sizes its
 * orthographic view so a given area fits the screen.
 */
using UnityEngine;

namespace UI
{
	public class DemonstrativeShipCamera : MonoBehaviour
	{
		[SerializeField] private Camera _camera;
		[SerializeField] private Transform _background;
		[SerializeField] private float _defaultOrthographicsize = 30f;

		public Camera Camera  => _camera;
		public Transform Background => _background;

		private void Awake()
		{
			_camera.depth += 1;
			_camera.orthographicSize = _defaultOrthographicsize;
		}

		public float SetCameraOrthographicSize(float widthInUnits, float heightInUnits)
		{
			var size = ConvertSizeToOrthoSize(widthInUnits, heightInUnits);
			_camera.orthographicSize = size;

			return size;
		}

		private float ConvertSizeToOrthoSize(float x, float y)
		{
			var aspect = (float)Screen.width / Screen.height;
			x /= aspect;
			// Width is turned into the height it needs at the screen aspect and the larger height
			// is halved. Example: 1920×1080 (aspect ≈1.78), 32×10 units → 18 vs 10 → size 9.
			return (x > y ? x : y) * 0.5f;
		}
	}
}
