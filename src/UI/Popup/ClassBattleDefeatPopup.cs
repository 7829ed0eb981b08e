/*
 * Defeat version of the battle end popup. Setup fills the shared fields through the base class,
 * sets a tip for the killing module category, and starts two coroutines: the intro animation and
 * an endless flicker of the defeat image. The intro scales and fades in the top block while the
 * defeat image pulses, then grows the tip area. Only after that does it fade in the OK button and
 * make it clickable.
 */
using System.Collections;
using Battle;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class ClassBattleDefeatPopup : ClassBattleEndPopup
    {
        [SerializeField] private Text _tipText;

        [SerializeField] private Image _defeatImage;

        /// <summary>
        /// The default blink tint is a mid grey, 160 of 255 on each channel.
        /// </summary>
        [SerializeField] private Color _defeatBlinkColor = new Color(160 / 255f, 160 / 255f, 160 / 255f);
        
        [SerializeField] private CanvasGroup _okButtonGroup;

        [SerializeField] private RectTransform _topTransform;

        [SerializeField] private CanvasGroup _topGroup;

        [SerializeField] private LayoutElement _tipElement;
        
        [SerializeField] private RectTransform _defeatTransform;
        
        protected override string[] CloseButtonTexts => Settings.defeatTexts;

        protected override IEnumerator Animation()
        {
            _okButtonGroup.alpha = 0;
            // The OK button is invisible and ignores clicks until the intro sequence completes.
            _okButtonGroup.blocksRaycasts = false;
            
            var sequence = DOTween.Sequence()
                .Append(GetTopTween())
                .Append(GetTipTween());
            
            yield return sequence.Play().WaitForCompletion();
            
            _okButtonGroup.blocksRaycasts = true;
            _okButtonGroup.DOFade(1.0f, 0.5f).SetEase(Easing).Play();
        }

        internal ClassBattleDefeatPopup Setup(BattleEndContext context)
        {
            SetupInternal(context);
            
            _tipText.text = TipManager.Instance.GetTip(context.KillingModuleCategory);
            
            StartCoroutine(Animation());
            StartCoroutine(Flickering());
            return this;
        }

        private IEnumerator Flickering()
        {
            while (true)
            {
                // Random here is the injected IRandom field. Each round waits a random number of
                // seconds from Range(2, 8), then blinks Range(1, 4) times with random frame gaps.
                // The loop only ends when the coroutine is stopped or the object is destroyed.
                yield return new WaitForSeconds(Random.Range(2, 8));
                int flickerCount = Random.Range(1, 4);
                for (int i = 0; i < flickerCount; i++)
                {
                    _defeatImage.color = _defeatBlinkColor;
                    yield return new YieldInstructions.WaitFrames(Random.Range(2, 6));
                    _defeatImage.color = Color.white;
                    yield return new YieldInstructions.WaitFrames(Random.Range(2, 12));
                }
            }
        }

        private Tween GetTopTween()
        {
            // All three tweens start at time 0 and last 0.5 s. From makes the scale and alpha grow
            // from 0 to their current values. The defeat image scales to 1.2 and back through a
            // two-loop yoyo, so the whole block takes about 1 s.
            return DOTween.Sequence()
                .Insert(0f,
                    _topTransform
                        .DOScale(0.0f, 0.5f)
                        .From()
                        .SetEase(Easing))
                .Insert(0f,
                    _topGroup
                        .DOFade(0f, 0.5f)
                        .From()
                        .SetEase(Easing))
                .Insert(0f, _defeatTransform
                    .DOScale(1.2f, 0.5f)
                    .SetLoops(2, LoopType.Yoyo)
                    .SetEase(Easing));
        }

        private Tween GetTipTween()
        {
            // The tip element's preferred size animates from zero to its current value, so the
            // layout opens up to reveal the tip.
            return _tipElement
                .DOPreferredSize(Vector2.zero, 0.5f)
                .From()
                .SetEase(Easing);
        }
    }
}
