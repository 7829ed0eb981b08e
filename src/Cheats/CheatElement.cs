/*
 * Base class for cheat panel elements. ApplySettings stores the settings before calling the
 * subclass hook, so ApplySettingsInternal can read Settings.
 */
using UI.Buttons;
using UnityEngine;

namespace Cheats
{
    public abstract class CheatElement : MonoBehaviour
    {
        public virtual void SetParent(Transform parent)
        {
            var rectTransform = GetComponent<RectTransform>();
            rectTransform.SetParent(parent);
            // SetParent keeps the world position by default, which can alter the local scale, so
            // the scale is reset afterwards.
            rectTransform.localScale = Vector3.one;
        }

        public void ApplySettings(CheatElementSettings settings)
        {
            Settings = settings;
            ApplySettingsInternal();
        }

        public abstract void ApplySettingsInternal();

        protected CheatElementSettings Settings { get; private set; }
    }
}
