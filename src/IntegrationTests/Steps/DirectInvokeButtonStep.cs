/*
 * Fires a Button's onClick listeners directly instead of simulating a touch, and skips the
 * clickability check.
 */
using System.Collections;

namespace IntegrationTests.Steps
{
    public class DirectInvokeButtonStep : ClickButtonStep
    {
        public DirectInvokeButtonStep(string path) : base(path, false)
        {
        }

        protected override IEnumerator PerformClick()
        {
            TargetMono.onClick.Invoke();

            yield return null;
        }
    }
}
