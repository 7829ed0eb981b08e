/*
 * Finds a component of type T and asserts that its own GameObject carries a Button that is active,
 * enabled and interactable. It then clicks that Button through a nested ClickMonoStep. Unlike
 * ClickMonoStep, T need not handle pointer clicks itself.
 */
using System.Collections;
using Extensions;
using IntegrationTests.Finders;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace IntegrationTests.Steps
{
    public class ClickMonoWithButtonStep<T> : TestStep where T : MonoBehaviour
    {
        private readonly IFinder<T> _finder;
        private readonly bool _checkAvailability;

        protected override string InternalParams { get; } = string.Empty;

        public ClickMonoWithButtonStep(IFinder<T> finder, bool checkAvailability = true)
        {
            _finder = finder;
            _checkAvailability = checkAvailability;
            SetTimeout(10);
        }

        public ClickMonoWithButtonStep(string path, bool checkAvailability = true) : this(Finder.Mono<T>(path), checkAvailability)
        {
            InternalParams = path;
        }

        protected override IEnumerator InternalExecute()
        {
            var targetMono = _finder.Find(this);

            Assert.IsTrue(targetMono != null, LocalAssertMessage($"{typeof(T).GetRealTypeName()} not found"));

            // GetComponent looks only on the found object's own GameObject, not on its children.
            var button = targetMono.GetComponent<Button>();

            Assert.IsTrue(button != null, LocalAssertMessage($"Button component on '{typeof(T).GetRealTypeName()}' not found"));
            // Checked here even when _checkAvailability is false, so a disabled button always
            // fails the step.
            Assert.IsTrue(button.isActiveAndEnabled && button.interactable,
                LocalAssertMessage($"Button on '{typeof(T).GetRealTypeName()}' disabled or not interactable"));

            yield return AddSubStep(new ClickMonoStep<Button>(button, _checkAvailability));
        }
    }
}
