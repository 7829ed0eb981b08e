/*
 * Fades a canvas group in over the second half of a ratio.
 */
using UnityEngine;

namespace UI.Controls
{
    public class RatioView : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup _canvasGroup;
        
        /// <summary>
        /// An input of 0.5 or less gives alpha 0, and 0.8 gives 0.6; raycasts are blocked only once
        /// alpha passes 0.5, which means an input above 0.75.
        /// </summary>
        public void UpdateView(float ratio)
        {
            ratio = Mathf.Clamp01(ratio * 2 - 1);
            _canvasGroup.alpha = ratio;
            _canvasGroup.blocksRaycasts = ratio > 0.5f;
        }
    }
}
