/*
 * Finds a clickable component of type T through an IFinder and asserts that it exists. Unless the
 * check is turned off, it also asserts that the component is clickable, then simulates a touch at
 * the centre of its RectTransform. Subclasses can replace PerformClick to act differently while
 * reusing the lookup; TargetMono and TargetPoint are filled before it runs.
 */
using System.Collections;
using Extensions;
using IntegrationTests.Finders;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;

namespace IntegrationTests.Steps
{
    public class ClickMonoStep<T> : TestStep
        where T : MonoBehaviour, IPointerClickHandler
    {
        private readonly IFinder<T> _finder;
        private readonly bool _checkAvailability;

        protected Vector2 TargetPoint;
        protected T TargetMono;

        /// <summary>
        /// Empty unless built from a path, in which case the path is shown as the step's
        /// parameters.
        /// </summary>
        protected override string InternalParams { get; } = string.Empty;

        public ClickMonoStep(IFinder<T> finder, bool checkAvailability = true)
        {
            _finder = finder;
            _checkAvailability = checkAvailability;
            SetTimeout(10);
        }

        public ClickMonoStep(string path, bool checkAvailability = true) : this(Finder.Mono<T>(path), checkAvailability)
        {
            InternalParams = path;
        }

        /// <summary>
        /// Wraps an already known instance in FakeFinder so the same lookup path is used.
        /// </summary>
        public ClickMonoStep(T target, bool checkAvailability = true) : this(new FakeFinder<T>(target), checkAvailability)
        {
        }

        protected override IEnumerator InternalExecute()
        {
            TargetMono = _finder.Find(this);

            Assert.IsTrue(TargetMono != null, LocalAssertMessage($"{typeof(T).GetRealTypeName()} not found"));

            var rectTransform = TargetMono.GetComponent<RectTransform>();
            TargetPoint = Utils.PointerHelper.GetScreenCoordinatesOfCenter(rectTransform);

            if (_checkAvailability)
            {
                Asserts.AssertIsClickable(TargetMono, this);
            }

            yield return PerformClick();
        }

        protected virtual IEnumerator PerformClick()
        {
            yield return TestInput.ClickSimulation(TargetPoint);
        }
    }
}
