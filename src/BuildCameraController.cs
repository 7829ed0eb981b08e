using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UI;
using UI.Controls.Base;
using UI.Popup;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
#if UNITY_EDITOR
using IO;
using NUnit.Framework;
#endif

public class BuildCameraController : BaseUIElement, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    [SerializeField] float _rectUnitToPixelMultiplier = 1000;
    [SerializeField] private ScrollRect _scrollRect;
    [SerializeField] private RectTransform _rect;
    [SerializeField] private Camera _camera;

    [Inject] private readonly FirstTimeFlow _firstTimeFlow;
    [Inject] private readonly PopupManager _popupManager;
    [Inject] private readonly BuildCamera _buildCamera;
    [Inject] private readonly ShipyardUI _shipyardUi;
    private List<Vector3> _positions;
    private List<float> _interpolationSteps;
    private List<float> _cameraSizes;
    private Transform _cameraTransform;
    private bool _isDragged;

    protected override void Awake()
    {
        base.Awake();

        _cameraTransform = _camera.GetComponent<Transform>();
        EventManager.Attach<ShipyardTabActivated>(OnShipyardTabActivated);
        _popupManager.PopupShown += OnPopupShown;
    }

    private void Update()
    {
        if (_isDragged)
        {
            var scrollRectValue = _scrollRect.horizontalNormalizedPosition;
            float leftStep = 0f;
            float rightStep = 1f;
            int leftIndex = 0;

            for (int i = _interpolationSteps.Count - 2; i >= 0; i--)
            {
                if (_interpolationSteps[i] < scrollRectValue)
                {
                    leftIndex = i;
                    leftStep = _interpolationSteps[i];
                    rightStep = _interpolationSteps[i + 1];
                    break;
                }
            }

            float t = (scrollRectValue - leftStep) / (rightStep - leftStep);

            Vector3 leftValue = _positions[leftIndex];
            Vector3 rightValue = _positions.Count > 1 ? _positions[leftIndex + 1] : _positions[leftIndex];
            Vector3 finalPosition = Vector3.Lerp(leftValue, rightValue, t);

            var leftSize = _cameraSizes[leftIndex];
            var rightSize = _cameraSizes.Count > 1 ? _cameraSizes[leftIndex + 1] : _cameraSizes[leftIndex];
            var finalSize = Mathf.Lerp(leftSize, rightSize, t);

            _camera.orthographicSize = finalSize;
            _cameraTransform.position = finalPosition;

            _scrollRect.scrollSensitivity = _camera.orthographicSize / 10f;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        EventManager.Detach<ShipyardTabActivated>(OnShipyardTabActivated);
        _popupManager.PopupShown -= OnPopupShown;
    }

    private void OnPopupShown([NotNull] IPopup popup)
    {
        if (popup is TryShipPopup
            || popup is ReplacePopup
            || popup is ReplaceByTrialPopup
            || popup is BuyTrialShipPopup)
        {
            ForceEndDrag();
        }
    }

    private void OnShipyardTabActivated(ShipyardTabActivated e)
    {
        if (e.Type.EqualsAnyOf(ShipyardTabType.Yard, ShipyardTabType.Buy))
        {
            Enable();
        }
        else
        {
            Disable();
        }
    }

    private int FindNearest(float p)
    {
        float minDist = float.MaxValue;
        int minIndex = 0;
        for (int i = 0; i < _interpolationSteps.Count; i++)
        {
            var interpolationStep = _interpolationSteps[i];
            var dist = Mathf.Abs(interpolationStep - p);
            if (dist < minDist)
            {
                minDist = dist;
                minIndex = i;
            }
        }

        return minIndex;
    }

    public void OnPointerClick(PointerEventData e)
    {
        if (IsLocked)
        {
            return;
        }

        if (!_firstTimeFlow.IsCompleted())
        {
            return;
        }

        if (!_isDragged)
        {
            _shipyardUi.ShipClicked();
        }
    }

    public void OnDrag(PointerEventData e)
    {
        if (IsLocked)
        {
            return;
        }

        if (!_firstTimeFlow.IsCompleted())
        {
            return;
        }

        _isDragged = true;
        _scrollRect.DOKill();
    }

    public void OnEndDrag(PointerEventData e)
    {
        if (IsLocked)
        {
            return;
        }

        if (!_firstTimeFlow.IsCompleted())
        {
            return;
        }

        _isDragged = false;

        if (Mathf.Abs(_scrollRect.velocity.x) > 300)
        {
            if (_scrollRect.velocity.x < 0)
            {
                _shipyardUi.NextShip();
            }
            else
            {
                _shipyardUi.PreviousShip();
            }
        }
        else
        {
            var slot = FindNearest(_scrollRect.horizontalNormalizedPosition);
            _shipyardUi.ShowSlot(slot);
        }
    }

    public void ForceEndDrag()
    {
        EventSystem.current.currentInputModule.DeactivateModule();
        EventSystem.current.currentInputModule.ActivateModule();
        OnEndDrag(null);
    }

    private void Enable()
    {
        _scrollRect.gameObject.SetActive(true);
    }

    private void Disable()
    {
        _isDragged = false;
        _scrollRect.gameObject.SetActive(false);
    }

    public void SetPosition(int slot)
    {
        if (_interpolationSteps.Count > 0 && _interpolationSteps.Count > slot)
        {
            _rect.sizeDelta = new Vector2(_interpolationSteps.Count * _rectUnitToPixelMultiplier, _rect.sizeDelta.y);

            _scrollRect.DOHorizontalNormalizedPos(_interpolationSteps[slot], _buildCamera.ZoomOutDuration)
                .Play();
        }

        _isDragged = false;
    }

    internal void Set(List<Vector3> positions, List<float> cameraSizes, int stepCount)
    {
        _positions = positions;
        _cameraSizes = cameraSizes;

        if (stepCount <= 0)
        {
            _interpolationSteps = new List<float>() { 1f };
        }
        else
        {
            var divider = stepCount - 1f;
            _interpolationSteps =
                Enumerable.Range(0, stepCount).Select(index => index / divider).DefaultIfEmpty(0).ToList();
            _interpolationSteps[_interpolationSteps.Count - 1] = 1f;
        }
    }
}
