/*
 * Checks every five frames until an active GameObject with one of the tutorial popup names exists.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace IntegrationTests.Steps
{
    public class WaitForTutorialPopupShow : TestStep
    {
        /// <summary>
        /// Also read by the subclasses that wait for the popup to hide.
        /// </summary>
        protected readonly string[] Names = new [] {"TutorialPopup", "TutorialPopup(Clone)", "TutorialMiddlePopup"};

        protected override IEnumerator InternalExecute()
        {
            while (true)
            {
                var foundName = Names.FirstOrDefault(x => GameObject.Find(x) != null);
                if (foundName != null)
                {
                    break;
                }
                yield return new YieldInstructions.WaitFrames(5);
            }
        }
    }
}
