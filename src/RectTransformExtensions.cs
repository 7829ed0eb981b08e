/*
 * Helpers for RectTransform geometry: a rect's world center, moving its pivot with or without
 * shifting the rect, anchors, offsets and size delta one axis at a time, and rescaling a
 * camera-relative height to another orthographic size. Setters copy a struct property, change one
 * component and write it back, since these properties return copies. SetPivot with keepPosition
 * uses SetPivotSmart and GetRectReferenceCorner to measure how far the corner moved and cancel it.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

// ReSharper disable once CheckNamespace
public static class RectTransformExtensions
{
    /// <summary>
    /// Shared buffer filled by GetWorldCorners, reused by every call instead of allocating an array
    /// each time.
    /// </summary>
    private static readonly Vector3[] TempCorners = new Vector3[4];


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3 GetWorldCenter(this RectTransform transform)
    {
        var rectSize = transform.rect.size;
        // Offset from pivot to center in rect fractions, scaled to world units by size and
        // lossyScale, without the rect's rotation. Example: pivot (0,0), size (200,100), scale 1
        // gives (0.5,0.5)*(200,100) = (100,50) added to position.
        var normalizedSpace = Vector2.one / 2 - transform.pivot;
        var worldSpaceBySpace = normalizedSpace * rectSize * transform.lossyScale;

        return transform.position + (Vector3) worldSpaceBySpace;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetPivot(this RectTransform transform, Vector2 pivot, bool keepPosition = true)
    {
        if (keepPosition)
            transform.SetPivotSmart(pivot, true, false);
        else
            transform.pivot = pivot;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void SetPivotSmart(this RectTransform transform, Vector2 value, bool smart, bool parentSpace)
    {
        // Records the bottom-left corner in parent space, changes the pivot, measures again and
        // subtracts the difference from anchoredPosition so the corner returns. Example: width
        // 100, pivot x from 0.5 to 0 moves the corner +50, so anchoredPosition.x drops by 50. The
        // z part goes to world z through AddZ.
        var refCorner = GetRectReferenceCorner(transform, !parentSpace);

        transform.pivot = value;

        if (!smart)
            return;

        var delta = GetRectReferenceCorner(transform, !parentSpace) - refCorner;

        transform.anchoredPosition -= (Vector2) delta;
        transform.AddZ(-delta.z);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Vector3 GetRectReferenceCorner(this RectTransform transform, bool worldSpace)
    {
        // rect.min plus localPosition gives the corner in parent space, ignoring the rect's own
        // rotation and scale.
        if (!worldSpace)
            return (Vector3) transform.rect.min + transform.localPosition;

        // GetWorldCorners writes bottom-left first; that corner is converted to the parent's local
        // space, or returned in world space with no parent.
        transform.GetWorldCorners(TempCorners);

        if (transform.parent != null)
            return transform.parent.InverseTransformPoint(TempCorners[0]);

        return TempCorners[0];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetDefaultAnchors(this RectTransform transform)
    {
        var defaultValue = new Vector2(0.5f, 0.5f);

        transform.anchorMin = defaultValue;
        transform.anchorMax = defaultValue;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetMirrorOffsets(this RectTransform transform, Vector2 value)
    {
        // Insets opposite edges equally: (10,5) moves left and right 10 in and bottom and top 5
        // in.
        transform.offsetMin = value;
        transform.offsetMax = -value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetDeltaX(this RectTransform transform, float x)
    {
        var delta = transform.sizeDelta;
        delta.x = x;
        transform.sizeDelta = delta;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetDeltaY(this RectTransform transform, float y)
    {
        var delta = transform.sizeDelta;
        delta.y = y;
        transform.sizeDelta = delta;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetOffsetMinX(this RectTransform transform, float x)
    {
        var offset = transform.offsetMin;
        offset.x = x;
        transform.offsetMin = offset;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetOffsetMinY(this RectTransform transform, float y)
    {
        var offset = transform.offsetMin;
        offset.y = y;
        transform.offsetMin = offset;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetOffsetMaxX(this RectTransform transform, float x)
    {
        var offset = transform.offsetMax;
        offset.x = x;
        transform.offsetMax = offset;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetOffsetMaxY(this RectTransform transform, float y)
    {
        var offset = transform.offsetMax;
        offset.y = y;
        transform.offsetMax = offset;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float GetBoundsOffsetY(this RectTransform transform, Camera camera, float targetOrthoSize)
    {
        // Vertical camera-to-rect distance as a fraction of the orthographic half height, rescaled
        // to targetOrthoSize and negated. Example: rect y 3, camera y 0, size 5, target 10 gives
        // -6.
        return -(transform.position.y - camera.transform.position.y) / camera.orthographicSize * targetOrthoSize;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float GetScaleFactor(this RectTransform transform)
    {
        // Uses the nearest Canvas on this object or a parent; with none found the result is 1.
        return transform.GetComponentInParent<Canvas>()?.scaleFactor ?? 1;
    }
}
