/*
 * Maps 2D grid coordinates to row-major flat indices, returning -1 outside the grid, and orders
 * raycast hits by distance.
 */
using UnityEngine;

public class ArrayUtil
{
    public static int GetIndex(float x, float y, float width, float height)
    {
        if (x < 0 || x >= width || y < 0 || y >= height)
        {
            return -1;
        }
        // Floats are summed before flooring, e.g. (1.5, 2) with width 4 gives floor(9.5) = 9.
        return Mathf.FloorToInt(x + y * width);
    }

    public static int GetIndex(int x, int y, int width, int height)
    {
        if (x < 0 || x >= width || y < 0 || y >= height)
        {
            return -1;
        }
        return x + y * width;
    }

    public static int HitDistanceSort(RaycastHit2D a, RaycastHit2D b)
    {
        // Equal distances return 1, never 0.
        return (a.distance < b.distance) ? -1 : 1;
    }

}
