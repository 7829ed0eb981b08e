using System;
using DG.Tweening;
using Extensions;
#if UNITY_EDITOR
using IO;
#endif
using JetBrains.Annotations;
using UI;
using UnityEngine;
using Zenject;

public class BuildCamera : NonPersistentSingleton<BuildCamera>
{
    [Flags]
    private enum States
    {
        ZoomedOut = 0,
        ZoomingOut,
        ZoomedIn,
        ZoomingIn,
    }

    [SerializeField] private float _autoZoomMovementThreshold = 15;
    [SerializeField] private float _autoZoomOutDuration = 0.5f;
    [SerializeField] private float _autoZoomInDuration = 0.5f;
    [SerializeField] private float _autoZoomOutDelay = 0.25f;
    [SerializeField] private float _autoZoomInDelay = 0.5f;
    [SerializeField] private float _panSpeed = 5;
    [SerializeField] private float _minOrthoSize = 7;
    [SerializeField] private Camera _camera;
    [SerializeField] private Transform _transform;

    private const Ease Easing = Ease.InOutSine;

    public float ZoomOutDuration
    {
        get { return _autoZoomOutDuration; }
    }

    [Inject] private IO.IInput _input;
    [Inject] private ShipyardUI _shipyardUi;
    [Inject] private ModuleUIHandler _moduleUiHandler;
    [Inject] private BuildArea _buildArea;

    private Vector2 _oldMousePosition;
    private float _dragCheckTimer;
    private bool _wasInArea;
    private Ship _ship;
    private float _lastPinchDistance;
    private bool _isManualZoom;
    private float _cameraY;
    private Vector2 _mouseDownPrevPosition;

    public bool IsPanning { get; set; }
    public bool IsZooming { get; set; }

    public bool IsPanningOrZooming
    {
        get { return IsPanning || IsZooming; }
    }

    private States State { get; set; }
    private float DefaultOrthoSize
    {
        get { return _defaultOrthoSize; }
        set { _defaultOrthoSize = Mathf.Max(_minOrthoSize, value); }
    }

    private bool IsDraggingModule
    {
        get { return _moduleUiHandler.IsDraggingModule; }
    }

    public Transform Transform
    {
        get { return _transform; }
    }

    private void LateUpdate()
    {
        if (_ship != null && _shipyardUi.IsBuildMode && !DOTween.IsTweening(_ship.Transform))
        {
            if (_input.touchCount <= 1)
            {
                _lastPinchDistance = -1;
            }

            if (!IsDraggingModule && !_moduleUiHandler.IsTouchStartedOnUi && _buildArea.IsOver)
            {
                HandleZoom();
                HandlePanning();
            }

            var shipPosition = _ship.Transform.position;
            shipPosition.y = _cameraY;
            var gridsInView = Mathf.InverseLerp(DefaultOrthoSize, _minOrthoSize, _camera.orthographicSize);
            var halfPanLimit = _ship.GridSize / 2f * gridsInView;

            var camPos = Transform.position;
            camPos.x = Mathf.Clamp(camPos.x, shipPosition.x - halfPanLimit.x, shipPosition.x + halfPanLimit.x);
            camPos.y = Mathf.Clamp(camPos.y, shipPosition.y - halfPanLimit.y, shipPosition.y + halfPanLimit.y);
            Transform.position = camPos;
        }

        if (State == States.ZoomingIn || State == States.ZoomingOut)
        {
            _dragCheckTimer = 0;
        }

        if (_input.GetMouseButton(0))
        {
            _mouseDownPrevPosition = _input.mousePosition;
        }
    }

    private void ZoomOut(Vector3 position, float size, float delay = 0, float duration = 0.55f)
    {
        _isManualZoom = false;

        if (enabled)
        {
            DOTween.Kill(_camera);
            _camera.DOOrthoSize(size, duration)
                .SetEase(Easing)
                .SetDelay(delay)
                .OnStart(() => State = States.ZoomingOut)
                .OnComplete(() =>
                {
                    State = States.ZoomedOut;
                    EventManager.Send(new ShipyardUI.ShowShipGridEvent());
                })
                .Play();

            DOTween.Kill(Transform);
            Transform.DOMove(position, duration)
                .SetEase(Easing)
                .SetDelay(delay)
                .Play();
        }
    }

    public void OnModuleDrag()
    {
        if (_isManualZoom)
        {
            return;
        }

        if (State == States.ZoomedOut)
        {
            _dragCheckTimer = IsDraggingModule ? _dragCheckTimer + Time.deltaTime : 0;

            if (_dragCheckTimer > _autoZoomInDelay)
            {
                var dir = _oldMousePosition - _input.mousePosition;
                _oldMousePosition = _input.mousePosition;

                if (dir.magnitude < _autoZoomMovementThreshold)
                {
                    ZoomToCursor();
                }
                else
                {
                    _dragCheckTimer = 0;
                }
            }
        }
        else
        {
            if (_buildArea.IsOver)
            {
                FollowCursor();
            }
        }
    }

    private void ZoomToCursor()
    {
        DOTween.Kill(_camera);
        State = States.ZoomingIn;
        _camera.DOOrthoSize(_minOrthoSize, _autoZoomInDuration)
            .SetEase(Easing)
            .OnComplete(() => State = States.ZoomedIn)
            .Play();

        var position = _camera.ScreenToWorldPoint(_input.mousePosition);
        var currentScreenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
        var dir = currentScreenCenter - _input.mousePosition;
        dir *= _minOrthoSize * 2 / Screen.height;
        position += (Vector3) dir;

        Transform.DOMove(position, _autoZoomInDuration)
            .SetEase(Easing)
            .Play();
    }

    private void FollowCursor()
    {
        Vector2 position = _input.mousePosition;
        Vector2 point;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_buildArea.FollowArea, position, _camera,
            out point))
        {
            var halfSize = _buildArea.FollowArea.rect.size / 2f;
            var pivot = point / halfSize;
            Vector3 shift = pivot.FilterMagnitude01(0.9f, 1f);
            Transform.position += shift * _panSpeed * Time.deltaTime;
        }
    }

    public void HandlePanning()
    {
        if (_input.touchCount > 1)
        {
            return;
        }

        if (_input.GetMouseButton(0) && !_input.GetMouseButtonDown(0))
        {
            if ((_input.mousePosition - _mouseDownPrevPosition).sqrMagnitude > PanningThreshold || IsPanning)
            {
                if (_camera.orthographicSize < DefaultOrthoSize)
                {
                    _isManualZoom = true;
                    _camera.DOKill();
                    Transform.DOKill();
                }

                IsPanning = true;
                var originalPos = _camera.ScreenToWorldPoint(_mouseDownPrevPosition);
                var newPos = _camera.ScreenToWorldPoint(_input.mousePosition);
                var shift = originalPos - newPos;
                Transform.position += shift;
            }
        }
    }


    public void OnModuleDragEnd()
    {
        if (!_isManualZoom)
        {
            AutoZoomOut(State == States.ZoomingIn ? 0 : _autoZoomOutDelay, _autoZoomInDuration);
        }
    }


    public void OnModuleDragStart(bool startedAtGrid = false)
    {
        _dragCheckTimer = startedAtGrid ? 2.0f : 0.0f;
        _camera.DOKill();
        Transform.DOKill();

        if (State == States.ZoomingOut || State == States.ZoomingIn)
        {
            State = States.ZoomedOut;
        }
    }

    private void HandleZoom()
    {
        IsZooming = _input.touchCount == 2;

        if (IsZooming)
        {
            _isManualZoom = true;
            _camera.DOKill();
            Transform.DOKill();

            var shift = HandlePinch();
            var zoomLevel = Mathf.Clamp(shift + _camera.orthographicSize
                , _minOrthoSize
                , DefaultOrthoSize);

            if (Math.Abs(zoomLevel - DefaultOrthoSize) < 0.5f)
            {
                _isManualZoom = false;
                State = States.ZoomedOut;
            }

            _camera.orthographicSize = zoomLevel;
        }
    }

    private float HandlePinch()
    {
        Touch touchZero = _input.GetTouch(0);
        Touch touchOne = _input.GetTouch(1);

        float currentPinchDistance = (touchZero.position - touchOne.position).magnitude;
        float deltaMagnitudeDiff = _lastPinchDistance - currentPinchDistance;

        if (_lastPinchDistance <= 0)
        {
            deltaMagnitudeDiff = 0;
        }
        else
        {
            deltaMagnitudeDiff /= _camera.orthographicSize * 5;
        }

        _lastPinchDistance = currentPinchDistance;

        return deltaMagnitudeDiff;
    }


    private void AutoZoomOut(float delay, float duration)
    {
        var pos = _shipyardUi.GetCameraPosition();
        pos.y = _cameraY;
        ZoomOut(pos, DefaultOrthoSize, delay, duration);
    }

    internal void ShowShip([NotNull] Ship ship, RectTransform bounds, bool supportCounter)
    {
        _ship = ship;
        var size = ship.GridSize;
        if (ship.IsSupport && supportCounter)
        {
            size.y *= 1.15f;
        }

        DefaultOrthoSize = _shipyardUi.CalculateOrthoSize(size, bounds);
        _cameraY = bounds.GetBoundsOffsetY(_camera, DefaultOrthoSize);

        var pos = _shipyardUi.GetCameraPosition();
        pos.y = _cameraY;
        ZoomOut(pos, DefaultOrthoSize);
    }

    internal void ShowSlot(Slot slot, RectTransform bounds)
    {
        _ship = slot.Main;
        DefaultOrthoSize = _shipyardUi.CalculateOrthoSize(slot, bounds);
        _cameraY = bounds.GetBoundsOffsetY(_camera, DefaultOrthoSize);

        var pos = _shipyardUi.GetCameraPosition();
        pos.y = _cameraY;
        ZoomOut(pos, DefaultOrthoSize);
    }

    internal void ShowEmpty(Vector3 pos, float size = EmptySlotZoomOutOrthosize)
    {
        DefaultOrthoSize = size;
        ZoomOut(pos, DefaultOrthoSize);
    }

    private const float PanningThreshold = 36f;

    private float _defaultOrthoSize;

    public const float EmptySlotZoomOutOrthosize = 10f;
}
