/*
 * Highlight options edited in the inspector: the prefab type, a fixed or rect-derived size, and a
 * tint, with auto-sizing and cyan as defaults.
 */
using System;
using UnityEngine;

namespace Tutorial
{
    [Serializable]
    public class TutorialHighlightSettings : AbstractTutorialPointerSettings
    {
        public TutorialHighlightType Type;
        public Vector2 ManualSize;
        [Tooltip("Works only for RectTransform")]
        public bool AutoSize = true;
        public Color Color = Color.cyan;
    }
}
