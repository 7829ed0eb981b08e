/*
 * Finishes once an event of type T is raised after the step starts; the local handler detaches
 * itself on the first such event.
 */
using System.Collections;
using UnityEngine;

namespace IntegrationTests.Steps
{
	public class WaitForEvent<T> : TestStep where T : EventManager.IEvent
	{
		protected override IEnumerator InternalExecute()
		{
			var eventFired = false;

			EventManager.Attach<T>(HandleEvent);

			void HandleEvent(T e)
			{
				eventFired = true;
				EventManager.Detach<T>(HandleEvent);
			}

			yield return new WaitUntil(() => eventFired);
		}
	}
}
