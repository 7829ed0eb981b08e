/*
 * Each method returns a copy of a Vector3 with one component replaced; Vector3 is a struct passed
 * by value, so the caller's vector is unchanged, e.g. (1, 2, 3).WithY(5) gives (1, 5, 3).
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Extensions
{
    public static class VectorExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 WithX(this Vector3 input, float x)
        {
            input.x = x;
            return input;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 WithY(this Vector3 input, float y)
        {
            input.y = y;
            return input;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 WithZ(this Vector3 input, float z)
        {
            input.z = z;
            return input;
        }
    }
}
