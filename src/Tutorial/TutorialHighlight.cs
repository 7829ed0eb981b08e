/*
 * Highlight overlay that runs the shared pointer setup, then tints its image, pulses it, and sizes
 * itself to the target or to a fixed size.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial
{
    [RequireComponent(typeof(CanvasGroup))]
    public class TutorialHighlight : AbstractTutorialPointer<TutorialHighlightSettings>
    {
        [SerializeField] private TutorialHighlightType _type;
        [SerializeField] private Image _image;

        public TutorialHighlightType Type { get { return _type; } }

        public override void Setup(TutorialHighlightSettings settings, Transform target)
        {
            base.Setup(settings, target);
            _image.color = settings.Color;

            // Fades to zero alpha over one second and back, looping forever (-1) with a sine ease.
            _image.DOFade(0, 1).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).Play();


            // AutoSize falls back to ManualSize when the target is not a RectTransform.
            if (settings.AutoSize && target is RectTransform rectTransform)
            {
                Transform.sizeDelta = rectTransform.rect.size;
            }
            else
            {
                Transform.sizeDelta = settings.ManualSize;
            }
        }
    }
}
