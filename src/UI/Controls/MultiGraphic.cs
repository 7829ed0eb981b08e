/*
 * Non-drawing graphic that forwards colour changes to a list of other graphics, so a selectable's
 * tint can drive several graphics at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Controls
{
    public class MultiGraphic : NonDrawingGraphic
    {
        [SerializeField]
        private Graphic[] _graphics;
        
        public override Color color
        {
            get => base.color;
            set
            {
                foreach (var graphic in _graphics)
                {
                    graphic.color = value;
                }
                
                base.color = value;
            }
        }

        /// <summary>
        /// Only the listed graphics fade; the base fade is skipped, which makes no visible
        /// difference since this graphic draws nothing.
        /// </summary>
        public override void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            foreach (var graphic in _graphics)
            {
                graphic.CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, useRGB);
            }
        }
    }
}
