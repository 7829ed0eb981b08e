/*
 * Finds a MonoBehaviour by one of two paths. If no GameObject finder was supplied, it scans every
 * loaded instance of T against the conditions; otherwise it resolves a GameObject through that
 * finder and reads the component from it. The conditions constructor leaves the GameObject finder
 * null, which selects the scan. Both paths assert, so a failed lookup stops the test instead of
 * returning null.
 */
using System.Linq;
using Extensions;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;


namespace IntegrationTests.Finders
{
    public class MonoFinder<T> : AbstractFinder<T> where T : MonoBehaviour
    {
        private readonly IFinder<GameObject> _gameObjectFinder;


        public MonoFinder([NotNull] string mask) : this(new GameObjectFinder(mask))
        {
        }

        public MonoFinder([NotNull] IFinder<GameObject> gameObjectFinder) : base()
        {
            _gameObjectFinder = gameObjectFinder;
        }

        public MonoFinder(params Condition<T>[] conditions) : base(conditions)
        {
        }

        public override T Find(bool includeInactive = false)
        {
            T result;

            if (_gameObjectFinder == null)
            {
                result = Resources
                    .FindObjectsOfTypeAll<T>()
                    .Where(CheckConditions)
                    .FirstOrDefault(x => x.gameObject.activeInHierarchy || includeInactive);

                Assert.IsTrue(result != null, LocalAssertMessage($"{typeof(T).Name} not found"));
            }
            else
            {
                // The path lookup passes the caller's includeInactive on.
                var gameObject = _gameObjectFinder.Find(this, 0, includeInactive);
                Assert.IsTrue(gameObject != null, LocalAssertMessage($"GameObject for {typeof(T).GetRealTypeName()} not found"));
                // GetComponent looks only on the found object itself, not on its children.
                result = gameObject.GetComponent<T>();
                Assert.IsTrue(result != null, LocalAssertMessage($"{typeof(T).GetRealTypeName()} not found on {gameObject.GetHierarchy()}"));
            }

            return result;
        }
    }
}
