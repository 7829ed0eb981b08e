/*
 * Simulates a click at the point produced by PointerHelper.GenerateClickData, first asserting that
 * at least one valid raycast target sits there.
 */
using System.Collections;
using System.Linq;
using NUnit.Framework;
using UnityEngine.EventSystems;
using Utils;

namespace IntegrationTests.Steps
{
    public class ClickCenterStep : TestStep
    {
        protected override IEnumerator InternalExecute()
        {
            PointerEventData data = PointerHelper.GenerateClickData();
            var results = new System.Collections.Generic.List<RaycastResult>();
            EventSystem.current.RaycastAll(data, results);

            results = results
                .Where(PointerHelper.IsRaycastResultValid)
                .ToList();

            // Fails the test instead of clicking empty space when nothing valid is under the
            // point.
            Assert.IsNotEmpty(results, LocalAssertMessage($"No raycast targets were found in {data.position}"));

            yield return TestInput.ClickSimulation(data.position);
        }
    }
}
