/*
 * Measures a RectTransform's world-space width and height from its bottom-left and top-right world
 * corners.
 */
using UnityEngine;

public static class ExtensionMethods
{
    public static Vector2 GetRectWorldSize(this RectTransform rectTransform)
    {
        var corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        return new Vector2(corners[2].x - corners[0].x, corners[2].y - corners[0].y);
    }
}
