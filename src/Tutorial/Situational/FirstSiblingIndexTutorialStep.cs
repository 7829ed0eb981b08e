/*
 * Step that waits for a RectTransform with the configured name to appear, moves it to the first
 * position among its siblings, and then completes.
 */
using System.Collections;
using IntegrationTests.Finders;
using UnityEngine;

namespace Tutorial.Situational
{
    /// <summary>
    /// Шаг туториала по смене иерархии UiElement'a на первую.
    /// </summary>
    public class FirstSiblingIndexTutorialStep : AbstractTutorialStep
    {
        [SerializeField]
        private string _targetName = default;

        #region Processing
        protected override void OnStartStep()
        {
            StartCoroutine(FindTargetAndSetFirstSiblingIndex());
        }
        
        /// <summary>
        /// Найти цель и установить ей первую иерархию.
        /// </summary>
        private IEnumerator FindTargetAndSetFirstSiblingIndex()
        {
            RectTransform target;
            
            // Searches again at the end of every frame until the object is found. If it never
            // appears, the step never completes.
            do
            {
                yield return new WaitForEndOfFrame();
                target = GameObjectFinder.FindComponent<RectTransform>(_targetName, false, true);
            } while(target == null);
            
            target.SetAsFirstSibling();
            CompleteStep();
        }
        #endregion
    }
}
