/*
 * Builds and plays the victory screen for a class battle. Setup clears the done flag, lets the
 * base popup apply the battle context, spawns one reward entry per resource under the rewards
 * container (a galaxy, scheme or generic prefab), records each entry with its galaxy settings
 * (null for non-galaxy rewards) and starts the Animation coroutine. Animation reveals the frame,
 * the versus block and the rewards area one after another. It then animates the entries one at a
 * time, pausing for a new-galaxy popup where one is needed, and finally enables the OK button.
 * WaitForAnimation lets callers wait for that last step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Battle;
using DG.Tweening;
using GalaxyExploration;
using UI.Rewards;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Popup
{
    public class ClassBattleVictoryPopup : ClassBattleEndPopup
    {
        /// <summary>
        /// Close button captions come from the shared settings' victory text list.
        /// </summary>
        protected override string[] CloseButtonTexts => this.Settings.victoryTexts;

        [SerializeField] private RectTransform _rewardsContent;
        [SerializeField] private LayoutElement _rewardsLayout;
        [SerializeField] private CanvasGroup _okButtonGroup;
        [SerializeField] private RectTransform _popupContent;
        [SerializeField] private CanvasGroup _popupContentGroup;
        [SerializeField] private RectTransform _versusTransform;
        [SerializeField] private CanvasGroup _versusGroup;
        
        [SerializeField] private ClassRewardItem _rewardPrefab;
        [SerializeField] private ClassSchemeRewardItem _schemeRewardItem;
        [SerializeField] private ClassGalaxyRewardItem _galaxyRewardItem;
        
        [Inject] private readonly PopupManager _popupManager;
        [Inject] private readonly IInstantiator _instantiator;
        
        /// <summary>
        /// Entries are put into their pre-animation state before the intro runs, so they stay in
        /// that state while the frame grows in; the OK group is hidden and ignores raycasts so it
        /// can't be pressed mid-sequence.
        /// </summary>
        protected override IEnumerator Animation()
        {
            foreach (BaseClassRewardItem item in _items.Keys)
            {
                item.PrepareToAnimate();
            }

            _okButtonGroup.alpha = 0;
            _okButtonGroup.blocksRaycasts = false;

            var animationSequence = DOTween.Sequence()
                .Append(GetPopupContentTween())
                .Append(GetVersusTween())
                .Append(GetRewardsContentTween());

            // The three appended tweens each last 0.5 s, so about 1.5 s pass before any reward
            // entry animates.
            yield return animationSequence.Play().WaitForCompletion();
            
            // For a galaxy reward, a true result from MarkAsSeen shows the new-galaxy popup, and
            // that popup must close before the entry animates; entries with null settings skip the
            // check.
            foreach ((var item, GalacticCoordinatesSettings galaxySettings) in _items)
            {
                // unlocked new galaxy
                if (galaxySettings != null && Player.MarkAsSeen(galaxySettings))
                {
                    var popup = _popupManager.ShowNewGalaxyPopup(galaxySettings);
                    yield return popup.WaitForClosing();
                }
                
                yield return item.Animate();
            }

            // Raycasts are re-enabled before the 0.5 s fade starts, so the button can be pressed
            // while it is still fading in.
            _okButtonGroup.blocksRaycasts = true;
            _okButtonGroup.DOFade(1, 0.5f).SetEase(Ease.InOutSine).Play();

            // Set only after every entry has animated; WaitForAnimation polls this flag.
            _isAnimationDone = true;
        }
        
        /// <summary>
        /// Cleared by Setup, so a reused popup waits for its new run.
        /// </summary>
        private bool _isAnimationDone = false;

        public IEnumerator WaitForAnimation()
        {
            // Checks once per frame; if the Animation coroutine is stopped before its end, the
            // flag stays false and this never completes.
            yield return new WaitUntil(() => _isAnimationDone);
        }

        /// <summary>
        /// Maps each spawned entry to its galaxy settings, or null for other reward types; the keys
        /// drive both the prepare pass and the per-entry animation.
        /// </summary>
        private Dictionary<BaseClassRewardItem, GalacticCoordinatesSettings> _items = null;

        /// <summary>
        /// Uses the injected instantiator, so it must run after injection; it returns this for
        /// chaining.
        /// </summary>
        public ClassBattleVictoryPopup Setup(BattleEndContext context, List<GameResources.GameResource> reward)
        {
            _isAnimationDone = false;
            
            SetupInternal(context);

            _items = new Dictionary<BaseClassRewardItem, GalacticCoordinatesSettings>();
            
            foreach (var item in reward)
            {
                switch (item.GameResourceType)
                {
                    case GameResources.GameResourceType.GalacticCoordinates:
                        var galaxyRewardItem = _instantiator.Instantiate<ClassGalaxyRewardItem>(_galaxyRewardItem, _rewardsContent);
                        // The galaxy entry's Setup returns the settings that Animation later
                        // checks for an unlock.
                        GalacticCoordinatesSettings galaxySettings = galaxyRewardItem.Setup(item);

                        // Each key is a freshly instantiated object, so Add never meets a
                        // duplicate key.
                        _items.Add(galaxyRewardItem, galaxySettings);
                        break;
                    case GameResources.GameResourceType.ShipScheme:
                        var schemeRewardItem = _instantiator.Instantiate<ClassSchemeRewardItem>(_schemeRewardItem, _rewardsContent);
                        schemeRewardItem.Setup(item);

                        _items.Add(schemeRewardItem, null);
                        break;
                    // Any other resource type uses the generic reward prefab.
                    default:
                        var rewardItem = _instantiator.Instantiate<ClassRewardItem>(_rewardPrefab, _rewardsContent);
                        rewardItem.Setup(item);

                        _items.Add(rewardItem, null);
                        break;
                }
            }
            
            // Started only after every entry exists, so the prepare pass in Animation sees all of
            // them.
            StartCoroutine(Animation());

            return this;
        }

        /// <summary>
        /// From() animates from scale 0 and alpha 0 up to the current values; both tweens are
        /// inserted at time 0, so they run together for 0.5 s.
        /// </summary>
        private Tween GetPopupContentTween()
        {
            return DOTween.Sequence()
                .Insert(0, _popupContent.DOScale(0, 0.5f).From().SetEase(Ease.InOutSine))
                .Insert(0, _popupContentGroup.DOFade(0, 0.5f).From().SetEase(Ease.InOutSine));
        }

        private Tween GetVersusTween()
        {
            return DOTween.Sequence()
                .Insert(0, _versusTransform.DOScale(0, 0.5f).From().SetEase(Ease.InOutSine))
                .Insert(0, _versusGroup.DOFade(0, 0.5f).From().SetEase(Ease.InOutSine));
        }

        /// <summary>
        /// Tweens the preferred size from zero up to its current value, so the rewards area expands
        /// over 0.5 s and pushes the layout as it grows.
        /// </summary>
        private Tween GetRewardsContentTween()
        {
            return DOTween.Sequence()
                .Insert(0, _rewardsLayout.DOPreferredSize(Vector2.zero, 0.5f).From().SetEase(Ease.InOutSine));
        }
    }
}
