/*
 * Moves an orthographic camera over a ship and the area its guns can reach. SetShip has to run
 * before the object is enabled, because OnEnable calls Refresh, which reads the ship. Refresh
 * computes the gun-reach bounds and the zoom limits, then tweens the camera to frame the whole
 * area. Each Update zooms toward the pointer, then pans by drag, then clamps the camera center
 * inside the bounds. Any zoom or drag kills the running tweens so that user input overrides the
 * framing animation.
 */
using System;
using System.Linq;
using DG.Tweening;
using ShipBuilding.Modules;
using UnityEngine;
using Zenject;

namespace UI
{
	public class AffectedAreasCamera : MonoBehaviour
	{
		[SerializeField]
		private float _minPinchScale = .2f;
		
		[SerializeField]
		private float _maxPinchScale = 1f;
		
		[SerializeField]
		private float _paddingTop = 2;
		
		[SerializeField]
		private float _tweenDuration = 1f;
		
		[SerializeField]
		private Camera _camera;
		
		[SerializeField]
		private Transform _background;
		
		[SerializeField]
		private ScalePanel _scalePanel;
		
		[Inject]
		private IO.IInput _input;

		private Ship _ship;
		
		/// <summary>
		/// Finger distance in pixels on the previous pinch frame; -1 means no pinch is in progress.
		/// </summary>
		private float _lastPinchDistance;
		
		private Vector2 _oldMousePosition;
		
		private Rect _bounds;

		private float _minOrthoSize;
		
		private float _maxOrthosize;

		private Vector3 _originalPosition; //original camera position
		
		private Tween _orthosizeTween;
		
		private Tween _positionTween;
		
		/// <summary>
		/// A change in touch count re-anchors the drag start, so adding or lifting a finger does
		/// not jump the camera.
		/// </summary>
		private int _prevTouchCount;

		private float _leftCameraBorder;
		
		private float _rightCameraBorder;
		
		private float _topCameraBorder;
		
		private float _bottomCameraBorder;
		
		private Transform _transform;
		
		private readonly Vector2 _bgAbsoluteOffset = new Vector3(.5f, .5f);
		
		public Camera GetCamera() => _camera;

		private float PinchScale
		{
			// Zoom speed follows the current zoom: at the maximum size it is _maxPinchScale, and
			// it falls toward _minPinchScale as the size shrinks (with defaults, half the maximum
			// size gives 0.6).
			get { return Mathf.Lerp(_minPinchScale, _maxPinchScale, _camera.orthographicSize / _maxOrthosize);}
		}

		private float ConvertSizeToOrthoSize(float x, float y)
		{
			// Returns the half-height that fits a world area of x by y on screen: for 10 by 8 on
			// 1920x1080, 10*1080/1920 = 5.625, max(8, 5.625) = 8, so 4.
			return Mathf.Max(y,x * Screen.height / (float) Screen.width) / 2f;
		}

		/// <summary>
		/// While true, Refresh returns without changing bounds, zoom or position.
		/// </summary>
		public bool LockRefresh
		{
			get; set;
		}

		private void Awake()
		{
			_transform = GetComponent<Transform>();
		}

		private void OnEnable()
		{
			_transform.position = _originalPosition;
			Refresh();
		}

		private void Update()
		{
			if (_ship == null)
			{
				return;
			}
			
			if (_prevTouchCount != _input.touchCount && _input.touchCount > 0)
			{
				_oldMousePosition = _input.GetTouch(0).position;
			}

			_prevTouchCount = _input.touchCount;

			HandleZoom();
			HandleDrag();
		
			CalculateCameraBorders();
			float x = Mathf.Clamp(_transform.position.x, _leftCameraBorder, _rightCameraBorder);
			float y = Mathf.Clamp(_transform.position.y, _bottomCameraBorder, _topCameraBorder);
			
			_transform.position = new Vector3(x, y, _transform.position.z);
		}

		private void HandleDrag()
		{
			if (_input.GetMouseButtonDown(0)) 
			{
				_oldMousePosition = _input.touchCount > 1 ? _input.GetTouch(0).position : _input.mousePosition;
			}
        
			if (_input.GetMouseButton(0)) 
			{
				Vector2 newMousePosition = _input.touchCount > 1 ? _input.GetTouch(0).position : _input.mousePosition;
				_orthosizeTween.SafeKill();
				_positionTween.SafeKill();
				var offset = (Vector3)(_oldMousePosition - newMousePosition);
				// Converts pixels to world units, since twice the ortho size spans Screen.height:
				// a size of 5 on 1000 px gives 0.01 units per pixel.
				offset *= _camera.orthographicSize * 2 / Screen.height;
				_transform.position += offset;
				_oldMousePosition = newMousePosition;
			}
		}

		private void CalculateCameraBorders()
		{
			var cameraHeight = _camera.orthographicSize;
			var cameraWidth = cameraHeight* Screen.width / Screen.height;

			// Limits for the camera center that keep the view edges inside the bounds; the top
			// limit also allows _paddingTop.
			_leftCameraBorder = _bounds.xMin + cameraWidth;
			_rightCameraBorder = _bounds.xMax - cameraWidth;

			_topCameraBorder = _bounds.yMax + _paddingTop - cameraHeight;
			_bottomCameraBorder = _bounds.yMin + cameraHeight;
        
			// When the bounds are narrower than the view, the center is fixed at the midpoint.
			if (_leftCameraBorder > _rightCameraBorder)
			{
				float center = (_leftCameraBorder + _rightCameraBorder) / 2f;
				_leftCameraBorder = center;
				_rightCameraBorder = center;
			}

			// When the bounds are shorter than the view, the camera is pinned so the view's bottom
			// sits on bounds.yMin.
			if (_bottomCameraBorder > _topCameraBorder)
			{
				_topCameraBorder = _bottomCameraBorder;
			}
		}

		private void HandleZoom()
		{
			// Scrolling up gives a negative offset, which shrinks the size and zooms in.
			var offset = _input.touchCount == 2 ? HandlePinch() : -3f*_input.mouseScrollDelta.y*PinchScale; // offset between frames
			
			if (_input.touchCount <= 1)
			{
				_lastPinchDistance = -1;
			}    
		
			if (Math.Abs(offset) > float.Epsilon)
			{
				_orthosizeTween.SafeKill();
				_positionTween.SafeKill();
				
				float oldSize = _camera.orthographicSize;
				var newSize = oldSize + offset;
				
				_camera.orthographicSize = Mathf.Clamp(newSize, _minOrthoSize, _maxOrthosize);

				// The pointer's world point is read after resizing; moving the camera by diff
				// times that offset puts the earlier point back under the pointer. For example,
				// size 10 to 8 gives diff 0.25.
				var diff = oldSize/_camera.orthographicSize - 1;
				
				var mousePos = _camera.ScreenToWorldPoint(_input.mousePosition);
				mousePos.z = _transform.position.z;
				
				_transform.position += (mousePos - _transform.position) * diff;
			}
		}

		private float HandlePinch()
		{
			Touch t0 = _input.GetTouch(0);
			Touch t1 = _input.GetTouch(1);
			float newDist = (t0.position - t1.position).magnitude;

			// Spreading the fingers makes this negative, which zooms in; dividing by the size and
			// multiplying by PinchScale sets the speed.
			float offset = _lastPinchDistance - newDist;

			// The first frame of a pinch only records the distance and does not zoom.
			if (_lastPinchDistance < 0) offset = 0;

			offset /= _camera.orthographicSize;
			// Special value for pinch scale.
			offset *= PinchScale;

			_lastPinchDistance = newDist;

			return offset;
		}

		public void SetShip(Ship ship)
		{
			_ship = ship;
			_originalPosition =
				new Vector3(_ship.Transform.position.x, _ship.Transform.position.y, transform.position.z);
		}

		internal void Refresh(bool firstTimeOnThatShip = true)
		{
			if (LockRefresh)
			{
				return;
			}

			_bounds = MaxRangeOfAffectedAreas(_ship);

			// The largest size frames the ship plus padding plus the bounds height; the smallest
			// frames only the ship plus padding.
			_maxOrthosize = ConvertSizeToOrthoSize(_ship.GridSize.x, _ship.GridSize.y + _paddingTop + _bounds.height);
			_minOrthoSize = ConvertSizeToOrthoSize(_ship.GridSize.x, _ship.GridSize.y + _paddingTop);

			TweenPosition(new Vector3(_originalPosition.x, (_bounds.yMax + _paddingTop) / 2f, _originalPosition.z));
			TweenOrthosize(_maxOrthosize);
			
			// Later refreshes on the same ship only re-frame the camera; the scale panel and
			// background are set only on the first refresh.
			if (!firstTimeOnThatShip)
			{
				return;
			}
			
			_scalePanel.ClearSpace();
			_scalePanel.SetOffset(_ship.Transform.position.y - _ship.GridSize.y / 2f);
			_scalePanel.ScaleSpace(_bounds.size.y);
			_background.position = (Vector2)_ship.GetCellContainer().position + _bgAbsoluteOffset;
		}

		private void TweenPosition(Vector3 position)
		{
			// The previous tween is killed first so two tweens never drive the camera at once.
			_positionTween.SafeKill();
			_positionTween = _transform.DOMove(position, _tweenDuration)
				.SetEase(Ease.InOutSine)
				.Play();
		}

		private void TweenOrthosize(float orthosize)
		{
			_orthosizeTween.SafeKill();
			_orthosizeTween = _camera.DOOrthoSize(orthosize, _tweenDuration)
				.SetEase(Ease.InOutSine)
				.Play();
		}
		
		/// <summary>
		/// Unites the ship rectangle with each gun's reach: the top is gun y plus range, the bottom
		/// is gun y plus range times cos(min(cone, 180)), and the sides are range times
		/// sin(min(cone, 90)). A 90° cone reaches sideways by the full range and not below the gun;
		/// a 180° cone also reaches the full range below it.
		/// </summary>
		private Rect MaxRangeOfAffectedAreas(Ship ship)
		{
			Rect bounds = new Rect();

			var guns = ship.GetGuns();
			var shipSize = ship.GridSize / 2f;
			var shipPosition = ship.Transform.position;
			if (guns.Count > 0) {
				bounds.yMin = Mathf.Min (
					shipPosition.y - shipSize.y, guns.Min (x => x.Transform.position.y + (x.Range * Mathf.Cos (Mathf.Min (x.FireCone, 180) * Mathf.Deg2Rad))));
				bounds.yMax = Mathf.Max (
					shipPosition.y + shipSize.y, guns.Max (x => x.Transform.position.y + x.Range));

				bounds.xMin = Mathf.Min (
					shipPosition.x - shipSize.x, guns.Min (x => x.Transform.position.x - x.Range * Mathf.Sin (Mathf.Min (x.FireCone, 90) * Mathf.Deg2Rad)));
				bounds.xMax = Mathf.Max (
					shipPosition.x + shipSize.x, guns.Max (x => x.Transform.position.x + x.Range * Mathf.Sin (Mathf.Min (x.FireCone, 90) * Mathf.Deg2Rad)));
			} else {
				bounds.xMin = shipPosition.x - shipSize.x;
				bounds.xMax = shipPosition.x + shipSize.x;
				bounds.yMin = shipPosition.y - shipSize.y;
				bounds.yMax = shipPosition.y + shipSize.y;
			}

			return bounds;
		}
	}
}
