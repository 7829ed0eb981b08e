/*
 * Step that finds a ScrollRect by name and tweens its normalized position to a target value with
 * DOTween, completing when the tween finishes.
 */
using System.Collections;
using DG.Tweening;
using IntegrationTests.Finders;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tutorial.Situational
{
    /// <summary>
    /// Скроллинг region(контента) на заданное значение скроллинга.
    /// </summary>
    public class ScrollingTutorialStep : AbstractTutorialStep
    {
        [Inject] 
        private readonly UIManager _uiManager = default;

        /// <summary>
        /// Ориентация скроллинга.
        /// </summary>
        [System.Serializable]
        private enum ScrollRectOrientation
        {
            /// <summary>
            /// Horizontal drives horizontalNormalizedPosition and Vertical drives
            /// verticalNormalizedPosition.
            /// </summary>
            Horizontal = 0,
            Vertical = 1
        }
        
        /// <summary>
        /// Имя игрового объекта на который навешан компонент ScrollRect.
        /// </summary>
        [SerializeField]
        private string _targetGameObjectName = default;
        /// <summary>
        /// Ориентация скроллинга.
        /// </summary>
        [SerializeField]
        private ScrollRectOrientation _orientation = default;
        /// <summary>
        /// Целевое значение скроллинга.
        /// </summary>
        [Range(0.0f, 1.0f)] 
        [SerializeField]
        private float _targetScrollingValue = 1.0f;
        /// <summary>
        /// Длительность скроллинга(в секундах).
        /// </summary>
        [SerializeField]
        private float _scrollingDuration = default;

        #region Processing
        protected override void OnStartStep()
        {
            StartCoroutine(Scroll());
        }
        
        private IEnumerator Scroll()
        {
            ScrollRect scrollRect;
            
            // Searches again at the end of every frame until the ScrollRect exists. If it never
            // appears, the step never completes.
            do
            {
                yield return new WaitForEndOfFrame();
                scrollRect = GameObjectFinder.FindComponent<ScrollRect>(_targetGameObjectName, false, true);
            } while(scrollRect == null);

            // Kills any tweens already running on this ScrollRect so they do not fight the
            // tutorial scroll.
            scrollRect.DOKill();

            switch (_orientation)
            {
                case ScrollRectOrientation.Horizontal:
                    // In Unity a horizontal value of 0 is the left edge and 1 is the right edge.
                    // Finishing the tween calls CompleteStep.
                    DOTweenModuleUI.DOHorizontalNormalizedPos(scrollRect, _targetScrollingValue,
                            _scrollingDuration).OnComplete(CompleteStep)
                        .Play();
                    break;
                
                case ScrollRectOrientation.Vertical:
                    // In Unity a vertical value of 0 is the bottom and 1 is the top. For example,
                    // the default 1.0 scrolls to the top.
                    DOTweenModuleUI.DOVerticalNormalizedPos(scrollRect, _targetScrollingValue,
                            _scrollingDuration).OnComplete(CompleteStep)
                        .Play();
                    break;
            }
        }
        #endregion
    }
}
