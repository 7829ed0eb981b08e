/*
 * Tracks whether the pointer is over this element by counting enter and exit events, and resets
 * the count on enable and disable. WasOver instead raycasts the current mouse or first touch
 * through the EventSystem.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace UI
{
  public class BuildArea : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
  {
    [SerializeField]
    private RectTransform _followArea;
    [Inject]
    private IO.IInput _input;
    
    private readonly List<RaycastResult> _raycastResults = new List<RaycastResult>();

    private int _count;
    private EventSystem _eventSystem;

    public bool IsOver { get; private set; }
    public RectTransform FollowArea => _followArea;

    private void Awake()
    {
      _eventSystem = EventSystem.current;
    }

    private void OnEnable()
    {
      IsOver = false;
      _count = 0;
    }

    private void OnDisable()
    {
      IsOver = false;
      _count = 0;
    }

    public bool WasOver
    {
      get
      {
        var pointerEventData = _input.touchCount > 0 ? Utils.PointerHelper.GenerateClickData(_input.GetTouch(0)) : 
          Utils.PointerHelper.GenerateClickData(_input.mousePosition);
        _eventSystem.RaycastAll(pointerEventData, _raycastResults);
        // The match is by GameObject name, so any hit object named "BuildArea" counts, not only
        // this one.
        return _raycastResults.Any(x => x.gameObject.name == "BuildArea");
      }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
      IsOver = true;
      // Each enter is counted, so IsOver stays true until an equal number of exits arrive.
      _count++;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      // Exits without a counted enter, such as those after an enable reset, are ignored so the
      // count never goes negative.
      if (_count == 0)
      {
        return;
      }
      _count--;
      IsOver = _count > 0;
    }
  }
}
