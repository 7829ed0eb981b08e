/*
 * Clicks the screen centre, then waits until the tutorial popup found before the click is gone or
 * inactive; if none is found, it ends after the click.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace IntegrationTests.Steps
{
	public class ClickTutorialPopup : WaitForTutorialPopupHide
	{
		protected override IEnumerator InternalExecute()
		{
			var foundName = Names.FirstOrDefault(x => GameObject.Find(x) != null);
			var tutorial = foundName != null ? GameObject.Find(foundName) : null;
			yield return AddSubStep(new ClickCenterStep());
            yield return new WaitUntil(() => tutorial == null || !tutorial.activeInHierarchy);
		}
	}
}
