// Stand-in for the DI library's Zenject.IInitializable and IInstantiator (library not available here).
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public interface IInitializable
    {
        void Initialize();
    }

    /// <summary>
    /// This stub declares only a few of Zenject's IInstantiator members; the library's interface
    /// also has, for example, parameterless Instantiate&lt;T&gt;() and InstantiateComponent.
    /// </summary>
    public interface IInstantiator
    {
        T Instantiate<T>(IEnumerable<object> extraArgs);
        GameObject InstantiatePrefab(Object prefab);
        GameObject InstantiatePrefab(Object prefab, Transform parentTransform);
        T InstantiatePrefabForComponent<T>(Object prefab);
        T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform);
        T InstantiatePrefabForComponent<T>(Object prefab, Vector3 position, Quaternion rotation, Transform parentTransform);
    }

    public class ZenjectException : System.Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }

        public ZenjectException(string message, System.Exception inner) : base(message, inner)
        {
        }
    }
}
