/*
 * Serializable integer 2D vector with value equality: ==, Equals and GetHashCode all use x and y,
 * so equal vectors hash alike.
 */
using System;
using UnityEngine;

[Serializable]
public struct IntVector2 : IEquatable<IntVector2>
{
    public int x;
    public int y;

    public IntVector2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// zero and one build a new value on each read.
    /// </summary>
    public static IntVector2 zero => new IntVector2(0, 0);
    public static IntVector2 one => new IntVector2(1, 1);

    public int sqrMagnitude => x * x + y * y;

    public Vector2 ToVector2()
    {
        return new Vector2(x, y);
    }

    public static IntVector2 operator +(IntVector2 a, IntVector2 b)
    {
        return new IntVector2(a.x + b.x, a.y + b.y);
    }

    public static IntVector2 operator -(IntVector2 a, IntVector2 b)
    {
        return new IntVector2(a.x - b.x, a.y - b.y);
    }

    /// <summary>
    /// Division yields a float Vector2, so (3, 4) / 2 gives (1.5, 2).
    /// </summary>
    public static Vector2 operator /(IntVector2 a, float d)
    {
        return new Vector2(a.x / d, a.y / d);
    }

    public static bool operator ==(IntVector2 a, IntVector2 b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(IntVector2 a, IntVector2 b)
    {
        return !(a == b);
    }

    public bool Equals(IntVector2 other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        return obj is IntVector2 other && this == other;
    }

    public override int GetHashCode()
    {
        // For (1, 2): 397 ^ 2 = 399.
        return (x * 397) ^ y;
    }

    public override string ToString()
    {
        return $"({x}, {y})";
    }
}
