/*
 * Scales and fades one carousel entry from a ratio given by CarouselView, where 1 means centred
 * and 0 means an item distance or more away. The scale is clamped to 0.6–1, the alpha is that
 * scale squared, and the unclamped ratio goes to RatioView.
 */
using UnityEngine;

namespace UI.Controls
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasGroup), typeof(RatioView))]
    public class CarouselItem : MonoBehaviour
    {
        public RectTransform Transform { get; private set; }
        public float X => Transform.anchoredPosition.x;

        private const float MaxScale = 1f;
        private const float MinScale = 0.6f;

        private CanvasGroup _canvasGroup;
        private RatioView _ratioView;

        private void Awake()
        {
            Initialize();
        }

        public void UpdateView(float ratio)
        {
            // Example: a ratio of 0.3 clamps to 0.6, which gives alpha 0.36; a ratio of 1 gives
            // full size and alpha 1.
            var scale = Mathf.Clamp(ratio, MinScale, MaxScale);
            Transform.localScale = new Vector3(scale, scale, scale);
            _canvasGroup.alpha = scale * scale;
            _ratioView.UpdateView(ratio);
        }

        /// <summary>
        /// Idempotent, and callable before Awake: CarouselView calls it from its own Initialize,
        /// which can run before this item's Awake.
        /// </summary>
        public void Initialize()
        {
            if (Transform == null)
                Transform = GetComponent<RectTransform>();

            if (_canvasGroup == null)
                _canvasGroup = GetComponent<CanvasGroup>();

            if (_ratioView == null)
                _ratioView = GetComponent<RatioView>();
        }
    }
}
