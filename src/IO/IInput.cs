/*
 * Mouse and touch input members named as on UnityEngine.Input, so callers can read input through a
 * replaceable object.
 */
using UnityEngine;

namespace IO
{
    public interface IInput
    {
        bool GetMouseButton(int button);
        bool GetMouseButtonDown(int button);
        bool GetMouseButtonUp(int button);
        Touch GetTouch(int index);
        int touchCount { get; }
        Vector2 mousePosition { get; }
        Vector2 mouseScrollDelta { get; }
    }
}
