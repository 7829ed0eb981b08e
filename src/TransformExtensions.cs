/*
 * Chainable helpers that replace (Set) or offset (Add) one axis of a Transform's position, in
 * world space or in the parent's space through localPosition, plus anchoredPosition setters for
 * RectTransform and ClearChildren, which destroys every child object. Each helper reads the
 * position struct, changes one component and writes the whole vector back, because editing the
 * returned copy would not move the Transform. Generic methods return input typed as T, so a
 * RectTransform stays a RectTransform through a chain such as rect.SetX(0).AddLocalY(5).
 */
using System.Runtime.CompilerServices;
using UnityEngine;

// ReSharper disable once CheckNamespace
public static class TransformExtensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ClearChildren(this Transform transform)
    {
        // Object.Destroy is deferred to the end of the frame, so children are not removed during
        // the loop and childCount still counts them until then.
        foreach (Transform o in transform)
            Object.Destroy(o.gameObject);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T SetX<T>(this T input, float x) where T : Transform
    {
        // position is world space; under a rotated parent, setting one axis here can change
        // several localPosition components.
        var v = input.position;
        v.x = x;
        input.position = v;
        return input;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T SetY<T>(this T input, float y) where T : Transform
    {
        var v = input.position;
        v.y = y;
        input.position = v;
        return input;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T SetZ<T>(this T input, float z) where T : Transform
    {
        var v = input.position;
        v.z = z;
        input.position = v;
        return input;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T SetLocalX<T>(this T input, float x) where T : Transform
    {
        // Local variants work in the parent's space; without a parent localPosition equals
        // position.
        var v = input.localPosition;
        v.x = x;
        input.localPosition = v;
        return input;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T SetLocalY<T>(this T input, float y) where T : Transform
    {
        var v = input.localPosition;
        v.y = y;
        input.localPosition = v;
        return input;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T SetLocalZ<T>(this T input, float z) where T : Transform
    {
        var v = input.localPosition;
        v.z = z;
        input.localPosition = v;
        return input;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T AddX<T>(this T input, float dX) where T : Transform
    {
        // Add variants offset rather than replace: AddX(2) on x = 3 leaves x = 5.
        var v = input.position;
        v.x += dX;
        input.position = v;
        return input;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T AddY<T>(this T input, float dY) where T : Transform
    {
        var v = input.position;
        v.y += dY;
        input.position = v;
        return input;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T AddZ<T>(this T input, float dZ) where T : Transform
    {
        // SetPivotSmart in RectTransformExtensions uses this to shift world z.
        var v = input.position;
        v.z += dZ;
        input.position = v;
        return input;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T AddLocalX<T>(this T input, float dX) where T : Transform
    {
        var v = input.localPosition;
        v.x += dX;
        input.localPosition = v;
        return input;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T AddLocalY<T>(this T input, float dY) where T : Transform
    {
        var v = input.localPosition;
        v.y += dY;
        input.localPosition = v;
        return input;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T AddLocalZ<T>(this T input, float dZ) where T : Transform
    {
        var v = input.localPosition;
        v.z += dZ;
        input.localPosition = v;
        return input;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static RectTransform SetAnchoredX(this RectTransform input, float x)
    {
        // These two take and return RectTransform rather than a generic T and change the position
        // relative to the anchors.
        var v = input.anchoredPosition;
        v.x = x;
        input.anchoredPosition = v;
        return input;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static RectTransform SetAnchoredY(this RectTransform input, float y)
    {
        var v = input.anchoredPosition;
        v.y = y;
        input.anchoredPosition = v;
        return input;
    }
}
