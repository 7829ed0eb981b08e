/*
 * Base for reward cards. Each subclass checks the resource type, fetches visual data from the
 * injected resource service and passes both to SetupInternal, which fills colors, count, name and
 * icon. Showing a card takes two steps: PrepareToAnimate hides it by zeroing the canvas group
 * alpha, then Animate runs as a coroutine and plays a half-second scale-down and fade-in.
 */
using System.Collections;
using DG.Tweening;
using GameResources;
using UI.Icons;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Rewards
{
    public abstract class BaseClassRewardItem : MonoBehaviour
    {
        [SerializeField]
        private Text _rewardName;

        [SerializeField]
        private Image _background;

        [SerializeField]
        private Image _border;

        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private IconAdapter _iconAdapter;

        [SerializeField]
        private Text _rewardAmount;

        [Inject]
        protected readonly GameResourceService _gameResourceService;

        [Inject]
        protected readonly Settings Settings;

        protected void SetupInternal(GameResource resource, GameResourceVisualData visualData, bool ignoreScale)
        {
            _background.color = visualData.BackColor;
            _border.color = visualData.BorderColor;
            _rewardAmount.text = resource.Count.ToString();
            _rewardName.text = visualData.Name;
            _iconAdapter.SetIcon(visualData, ignoreScale);
        }

        public void PrepareToAnimate()
        {
            // Call this before Animate, because DOFade tweens from the current alpha; on an
            // already opaque card only the scale effect would be visible.
            _canvasGroup.alpha = 0;
        }

        public IEnumerator Animate()
        {
            // Both tweens are inserted at time 0, so they run in parallel. From() makes the scale
            // start at 2 and end at the card's current scale.
            var sequence = DOTween.Sequence()
                .Insert(0, GetComponent<Transform>().DOScale(2, 0.5f).From().SetEase(Ease.InOutSine))
                .Insert(0, _canvasGroup.DOFade(1, 0.5f).SetEase(Ease.InOutSine));
            
            // The coroutine resumes only after the whole sequence completes, so callers can yield
            // on it to show cards one after another.
            yield return sequence.Play().WaitForCompletion();
        }
    }
}
