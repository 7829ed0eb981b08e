/*
 * Builds synthetic left-click PointerEventData and converts positions between transforms and
 * screen pixels, choosing the camera from the root canvas render mode. IsRaycastResultValid
 * decides whether a UI raycast hit can really receive a click. CopyCenterPosition chains the two
 * conversions to move one object onto another's on-screen center.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Utils {
  public static class PointerHelper {
    /// <summary>
    /// Camera.main is looked up on every access, so it follows whichever camera is currently tagged
    /// main, and it is null when none is.
    /// </summary>
    private static Camera Camera => Camera.main;

    /// <summary>
    /// Press and current positions are the same point with clickCount 1 and clickTime now,
    /// describing a click without drag movement.
    /// </summary>
    public static PointerEventData GenerateClickData(Vector2 position) {
      PointerEventData data = new PointerEventData(EventSystem.current) {
        button = PointerEventData.InputButton.Left,
        clickCount = 1,
        clickTime = Time.time,
        pressPosition = position,
        position = position,
        eligibleForClick = true
      };
      return data;
    }

    /// <summary>
    /// Targets the screen center, so a 1920x1080 screen gives (960, 540).
    /// </summary>
    public static PointerEventData GenerateClickData() {
      PointerEventData data = new PointerEventData(EventSystem.current) {
        button = PointerEventData.InputButton.Left,
        clickCount = 1,
        clickTime = Time.time,
        pressPosition = new Vector2(Screen.width/2f, Screen.height/2f),
        position = new Vector2(Screen.width/2f, Screen.height/2f),
        eligibleForClick = true
      };
      return data;
    }

    public static PointerEventData GenerateClickData(Touch touch) {
      PointerEventData data = new PointerEventData(EventSystem.current) {
        button = PointerEventData.InputButton.Left,
        clickCount = 1,
        clickTime = Time.time,
        pressPosition = touch.position,
        position = touch.position,
        eligibleForClick = true
      };
      return data; 
    }

    /// <summary>
    /// Rejects invalid or inactive hits and objects whose Graphic is missing, disabled or not a
    /// raycast target. It then walks CanvasGroups from the nearest outward, including inactive
    /// ones. The walk stops at the first group that does not block raycasts (result false) or at a
    /// group with ignoreParentGroups after counting it. For example, an inner group with
    /// ignoreParentGroups stays valid even if an outer group blocks nothing.
    /// </summary>
    public static bool IsRaycastResultValid(RaycastResult result) {
      if(!result.isValid || !result.gameObject.activeInHierarchy) return false;

      var graphic = result.gameObject.GetComponent<Graphic>();
      if(graphic == null || !graphic.enabled || !graphic.raycastTarget) return false;

      var res = true;
      var groups = graphic.GetComponentsInParent<CanvasGroup>(true);
      for(var i = 0; i < groups.Length; i++) {
        res &= groups[i].blocksRaycasts;
        if(!res || groups[i].ignoreParentGroups) break;
      }
      return res;
    }

    /// <summary>
    /// Gets coordinates of center for transform.
    /// Works with both RectTransform and ordinary transform objects
    /// </summary>
    public static Vector2 GetScreenCoordinatesOfCenter(Transform transform) {
      RectTransform rt;
      // RectTransforms go through the canvas-aware overload; any other transform projects its
      // position through the main camera.
      if ((rt = transform as RectTransform) != null) {
        return GetScreenCoordinatesOfCenter(rt);
      }
      else {
        Vector3 worldCoordinates = transform.position;
        return (Vector2)Camera.main.WorldToScreenPoint(worldCoordinates);
      }
    }

    /// <summary>
    /// Ignores canvases and RectTransform centers, always projecting the pivot position through the
    /// given camera or the main one.
    /// </summary>
    public static Vector2 GetScreenCoordinatesOfCenterExplicit(Transform transform, Camera camera = null) {
      if (camera == null) camera = Camera.main;
      return (Vector2)camera.WorldToScreenPoint(transform.position);
    }
    
    /// <summary>
    /// Calculates screen coordinates of center for RectTransform object.
    /// If Canvas is passed as parameter, calculates coordinates relatively to this canvas.
    /// Canvas aka Camera settings have higher priority than parent canvas)
    /// </summary>
    /// <param name="rectTransform">RectTransform object to work with</param>
    /// <param name="canvas">If not null, calculates coordinates relatively to this canvas</param>
    /// <returns>Screen Coordinates of the object's center</returns>
    public static Vector2 GetScreenCoordinatesOfCenter(RectTransform rectTransform, Canvas canvas = null) {
      Vector3 worldCenter = rectTransform.GetWorldCenter();
      if (canvas == null) {
        canvas = rectTransform.GetComponentInParent<Canvas>();
        // Without any parent canvas, the center is projected through the main camera as a world
        // object.
        if (canvas == null) {
          return (Vector2)Camera.WorldToScreenPoint(worldCenter);
        }
      }

      // The root canvas decides render mode and camera, so nested canvases behave like their
      // top-level canvas.
      canvas = canvas.rootCanvas;

      if (canvas.renderMode != RenderMode.ScreenSpaceOverlay) {
        // OverlayCanvas has special settings = don't use Camera
        return RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, worldCenter);
      }
      else {
        // In overlay mode, world coordinates are already screen pixels, so the center is returned
        // unchanged.
        return (Vector2)worldCenter;
      }
    }

    /// <summary>
    /// Inverse of the center lookup: it places the transform at the given screen point and then
    /// zeroes its local z so it stays flat in its parent.
    /// </summary>
    public static void SetScreenCoordinates(Transform transform, Vector2 screenCoords) {
      Canvas canvas = transform.GetComponentInParent<Canvas>();
      if (canvas == null) {
        // The Vector2 becomes a Vector3 with z 0 for this conversion.
        transform.position = Camera.ScreenToWorldPoint(screenCoords);
        return;
      }

      canvas = canvas.rootCanvas;

      if (canvas.renderMode != RenderMode.ScreenSpaceOverlay && canvas.worldCamera != null) {
        // Keeps the object's current distance from the canvas camera, so the move happens only in
        // the screen plane.
        float depth = canvas.worldCamera.WorldToScreenPoint(transform.position).z;
        transform.position = canvas.worldCamera.ScreenToWorldPoint(new Vector3(screenCoords.x, screenCoords.y, depth));
        Vector3 myLocalPos = transform.localPosition;
        myLocalPos.z = 0;
        transform.localPosition = myLocalPos;
      }
      else {
        // Overlay canvases, or camera canvases without a camera, treat screen pixels as world
        // coordinates directly.
        transform.position = screenCoords;
        Vector3 myLocalPos = transform.localPosition;
        myLocalPos.z = 0;
        transform.localPosition = myLocalPos;
      }
    }

    /// <summary>
    /// For example, if source's center is at screen (100, 200), target is moved so its own position
    /// lands at (100, 200).
    /// </summary>
    public static void CopyCenterPosition(Transform source, Transform target) {
      Vector2 position = GetScreenCoordinatesOfCenter(source);
      SetScreenCoordinates(target, position);
    }
  }
}
