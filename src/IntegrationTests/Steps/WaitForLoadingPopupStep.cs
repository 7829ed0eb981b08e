/*
 * Waits frame by frame until the LoadingPopup found at the start is no longer active, then waits
 * one more frame; if the popup was never found or gets destroyed, Assert.Fail stops the step.
 */
using System.Collections;
using IntegrationTests.Finders;
using NUnit.Framework;
using UI.Popup;

namespace IntegrationTests.Steps
{
    public class WaitForLoadingPopupStep : TestStep
    {
        protected override IEnumerator InternalExecute()
        {
            var finder = new MonoFinder<LoadingPopup>();
            var target = finder.Find();
            while (true)
            {
                // Unity's equality treats destroyed objects as null, so this check catches both
                // cases.
                if (target == null)
                {
                    Assert.Fail(LocalAssertMessage("Object 'LoadingPopup' was destroyed"));
                }
                if (!target.gameObject.activeInHierarchy)
                {
                    break;
                }
                yield return null;
            }
            yield return null;
        }
    }
}
