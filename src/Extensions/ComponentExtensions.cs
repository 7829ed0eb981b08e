/*
 * Walks from a component's own transform up through its parents and returns the first component of
 * type T, or null when none is found; a null component throws ArgumentNullException.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Extensions
{
    public static class ComponentExtensions
    {
        public static T GetFirstComponentInParent<T>([NotNull] this Component component) where T : Component
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            // A Transform is used directly; any other component looks up its Transform first.
            var currentTransform = component as Transform ?? component.GetComponent<Transform>();
            while (currentTransform != null)
            {
                var currentComponent = currentTransform.GetComponent<T>();
                if (currentComponent != null)
                {
                    return currentComponent;
                }

                currentTransform = currentTransform.parent;
            }

            return default;
        }
    }
}
