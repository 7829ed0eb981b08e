using System.Collections;
using System.Linq;
using UnityEngine;

namespace IntegrationTests.Steps
{
    public class WaitForTutorialPopupHide : WaitForTutorialPopupShow
    {
        protected override IEnumerator InternalExecute()
        {
            // Takes the first active name from Names. If none is found, Find(null) is called.
            var foundName = Names.FirstOrDefault(x => GameObject.Find(x) != null);
            var tutorial = GameObject.Find(foundName);
            // A destroyed or inactive object both count as hidden.
            yield return new WaitUntil(() => tutorial == null || !tutorial.activeInHierarchy);
        }
    }
}
