/*
 * Progress bar variant that, once a ship scheme is researched, hides the bar and shows only an
 * animated scheme counter. Before research it falls back to the base slider and "current/max"
 * counter.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Panels
{
    public class CompletedSchemeProgressBar : SchemeProgressBar
    {
        [SerializeField]
        private Text _completedCounter;
        [SerializeField]
        private GameObject _progressBarRoot;

        protected override void RefreshValue()
        {
            // Researched: the counter counts from the previous to the current scheme total over
            // TweenDuration and is truncated to whole numbers.
            if (State.IsResearched)
            {
                EnableCompletedGraphic(true);
                // The previous tween goes to SafeKill before the field is replaced, so the old
                // reference is not dropped while it is still running.
                Tween.SafeKill();
                Tween = DOVirtual
                    .Float(PrevState.CurrentSchemes, State.CurrentSchemes, TweenDuration, x =>
                    {
                        _completedCounter.text = ((int) x).ToString();
                    })
                    .Play();
            }
            else
            {
                EnableCompletedGraphic(false);
                base.RefreshValue();
            }
        }

        /// <summary>
        /// The bar root and the completed counter are switched in opposite directions, so only one
        /// is shown at a time.
        /// </summary>
        private void EnableCompletedGraphic(bool enable)
        {
            _progressBarRoot.SetActive(!enable);
            _completedCounter.gameObject.SetActive(enable);
        }
    }
}
