/*
 * Lets a prefab's own component stand for both the prefab and the type argument of Zenject's
 * InstantiatePrefabForComponent, so T is inferred. The three overloads forward without a parent,
 * with a parent, or with position, rotation and parent; the container instantiates, injects and
 * returns the T component.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Zenject;

// ReSharper disable once CheckNamespace
public static class ZenjectExtensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T Instantiate<T>(this IInstantiator instantiator, T prefab)
        where T : Component
    {
        return instantiator.InstantiatePrefabForComponent<T>(prefab);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T Instantiate<T>(this IInstantiator instantiator, T prefab, Transform parent)
        where T : Component
    {
        return instantiator.InstantiatePrefabForComponent<T>(prefab, parent);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T Instantiate<T>(this IInstantiator instantiator, T prefab, Vector3 position, Quaternion rotation, Transform parent)
        where T : Component
    {
        return instantiator.InstantiatePrefabForComponent<T>(prefab, position, rotation, parent);
    }
}
