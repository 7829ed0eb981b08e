/*
 * Base for UI icon components that need a RectTransform. Subclasses supply sprite, color and
 * raycast handling, while Show and Hide switch the whole GameObject on or off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Icons{
    [RequireComponent(typeof(RectTransform))]
    public abstract class AbstractIcon: MonoBehaviour, IIcon
    {
        public abstract bool RaycastTarget { get; set; }
        
        public abstract void SetSprite(Sprite sprite);
        public abstract void SetColor(Color color);
        private RectTransform _rectTransform;
        /// <summary>
        /// Looks up the RectTransform on first access and caches it; RequireComponent ensures
        /// GetComponent finds one.
        /// </summary>
        public RectTransform Transform => _rectTransform == null ? _rectTransform = GetComponent<RectTransform>() : _rectTransform;
        
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
