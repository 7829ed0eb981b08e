/*
 * Waits for a blueprint unlock popup to open and clicks its OK button; both sub-steps are
 * registered in the constructor and yielded in order by InternalExecute, followed by one extra
 * frame.
 */
using System.Collections;
using UI.Popup;

namespace IntegrationTests.Steps
{
    public class BlueprintUnlockPopupStep : TestStep
    {
        public BlueprintUnlockPopupStep()
        {
            AddSubStep(new WaitForPopupOpen<BlueprintUnlockPopup>());
            AddSubStep(new ClickButtonStep("BG/OkButton"));
        }

        protected override IEnumerator InternalExecute()
        {
            foreach (var step in SubSteps)
            {
                yield return step;
            }

            yield return null;
        }
    }
}
