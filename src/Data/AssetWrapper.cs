/*
 * Base ScriptableObject that stores one serialized reference-type value for subclasses to wrap.
 */
using UnityEngine;

namespace Data
{
    public abstract class AssetWrapper<T> : ScriptableObject where T : class
    {
        [SerializeField] public T Value;
    }
}
