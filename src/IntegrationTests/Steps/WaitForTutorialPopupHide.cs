using System.Collections;
using System.Linq;
using UnityEngine;

namespace IntegrationTests.Steps
{
    public class WaitForTutorialPopupHide : WaitForTutorialPopupShow
    {
        protected override IEnumerator InternalExecute()
        {
            // Takes the first active name from Names. If none is found, the popup counts as hidden.
            var foundName = Names.FirstOrDefault(x => GameObject.Find(x) != null);
            var tutorial = foundName != null ? GameObject.Find(foundName) : null;
            // A destroyed or inactive object both count as hidden.
            yield return new WaitUntil(() => tutorial == null || !tutorial.activeInHierarchy);
        }
    }
}
