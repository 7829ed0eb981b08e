/*
 * Assert helpers for integration test steps. SimpleAssert wraps a check that returns null on
 * success or a failure text. Its PerformAssert runs that check and fails the NUnit test, labelling
 * the failure with the assert's description, parent and index set through Setup. AssertIsClickable
 * checks a component at once, raycasting the current EventSystem from the target's screen centre.
 * AssertNotInteractable instead returns a deferred SimpleAssert that looks the object up by path
 * only when it is performed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IntegrationTests.Finders;
using IntegrationTests.Steps;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace IntegrationTests
{
    public static class Asserts
    {
        private class SimpleAssert : ISimpleAssert
        {
            private readonly string _description;
            /// <summary>
            /// Returns null when the assert holds and a failure description otherwise.
            /// </summary>
            private readonly Func<string> _check;
            /// <summary>
            /// Parent and index are set by Setup and used only by ToString to place the assert in
            /// its parent.
            /// </summary>
            private object _parent;
            private int _index;

            public SimpleAssert(string description, Func<string> check)
            {
                _description = description;
                _check = check;
            }

            public void PerformAssert(string prefix = null)
            {
                // A null or empty prefix leaves the message as is; the prefix "Step 3" gives "Step
                // 3: <message>".
                PerformAssert(message => string.IsNullOrEmpty(prefix) ? message : $"{prefix}: {message}");
            }

            public void PerformAssert(Func<string, string> messageFormatter)
            {
                var failure = _check();
                if (failure == null)
                {
                    return;
                }

                // For example: "parent => *2 AssertNotInteractable(Menu/Play) => 'Menu/Play' is
                // interactable".
                var message = $"{this} => {failure}";
                // A null formatter leaves the message unchanged.
                Assert.Fail(messageFormatter != null ? messageFormatter(message) : message);
            }

            public IAssert Setup(object parent, int index)
            {
                _parent = parent;
                _index = index;
                // Returns itself, so Setup can be chained.
                return this;
            }

            public override string ToString()
            {
                return (_parent == null ? string.Empty : $"{_parent} => ") + $"*{_index} {_description}";
            }
        }

        /// <summary>
        /// The target must be active, enabled, interactable when it is a Selectable, and be the
        /// first thing a pointer at its centre hits (or hold that thing as a child).
        /// </summary>
        public static void AssertIsClickable(MonoBehaviour target, TestStep step)
        {
            // The name is read before the null assert so that the failure messages can be built.
            var name = target != null ? target.name : "null";
            Assert.IsTrue(target != null, step.LocalAssertMessage("click target is null"));
            // A null target fails the assert above first, so target is not dereferenced here.
            Assert.IsTrue(target.isActiveAndEnabled, step.LocalAssertMessage($"'{name}' is not active"));

            var selectable = target.GetComponent<Selectable>();
            if (selectable != null)
            {
                // Only targets with a Selectable are checked for interactability.
                Assert.IsTrue(selectable.IsInteractable(), step.LocalAssertMessage($"'{name}' is not interactable"));
            }

            var eventSystem = EventSystem.current;
            // Without an EventSystem the raycast check is skipped, and the earlier checks decide.
            if (eventSystem == null)
            {
                return;
            }

            var position = PointerHelper.GetScreenCoordinatesOfCenter(target.transform);
            var results = new List<RaycastResult>();
            eventSystem.RaycastAll(PointerHelper.GenerateClickData(position), results);
            // The first active hit in the raycast results is taken as what a click at that point
            // reaches.
            var hit = results.FirstOrDefault(x => x.gameObject != null && x.gameObject.activeInHierarchy);

            // The default RaycastResult has a null gameObject, so an empty result list fails here.
            Assert.IsTrue(hit.gameObject != null, step.LocalAssertMessage($"nothing to click at '{name}' ({position})"));
            // IsChildOf is also true for the target itself, so hitting the target or any
            // descendant passes.
            Assert.IsTrue(hit.gameObject.transform.IsChildOf(target.transform),
                step.LocalAssertMessage($"'{name}' is covered by '{hit.gameObject.name}'"));
        }

        /// <summary>
        /// Passes when the object at path has a Selectable that is not interactable (or is not
        /// active); fails when it is missing or can be pressed.
        /// </summary>
        public static ISimpleAssert AssertNotInteractable(string path)
        {
            return new SimpleAssert($"AssertNotInteractable({path})", () =>
            {
                // The lookup runs each time the check is performed, not when the assert is built.
                var gameObject = Finder.GameObject(path, false).Find();
                if (gameObject == null)
                {
                    return $"'{path}' not found";
                }

                var selectable = gameObject.GetComponent<Selectable>();
                if (selectable == null)
                {
                    return $"'{path}' has no Selectable";
                }

                // A disabled or inactive Selectable counts as not interactable and passes.
                return selectable.isActiveAndEnabled && selectable.IsInteractable()
                    ? $"'{path}' is interactable"
                    : null;
            });
        }
    }
}
