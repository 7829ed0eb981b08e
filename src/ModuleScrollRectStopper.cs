/*
 * Freezes the parent scroll rect during a module drag. On the first frame of a drag it disables
 * scrolling and tweens this object back to the position saved by ModuleButtonDown, with y forced
 * to 0. With no drag, scrolling stays off only while the first-time flow forces a module info tap.
 */
using DG.Tweening;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ModuleScrollRectStopper : MonoBehaviour
{
    [Inject] private readonly ModuleUIHandler _moduleUIHandler;
    [Inject] private readonly FirstTimeFlow _firstTimeFlow;

    private bool _lastDrag;
    private Vector3 _keepPos;
    private ScrollRect _scrollRect;
    private Transform _transform;

    void Awake()
    {
        _transform = GetComponent<Transform>();
        _scrollRect = GetComponentInParent<ScrollRect>();
    }

    void Update()
    {
        var drag = _moduleUIHandler.IsDraggingModule;
        if (drag)
        {
            if (!_lastDrag)
            {
                _scrollRect.enabled = false;
                _transform.DOLocalMove(_keepPos, 0.5f).Play();
            }
        }
        else
            _scrollRect.enabled = !_firstTimeFlow.data.forceModuleInfoTap;
        _lastDrag = drag;
    }

    public void ModuleButtonDown()
    {
        _keepPos = _transform.localPosition;
        _keepPos.y = 0;
    }
}
