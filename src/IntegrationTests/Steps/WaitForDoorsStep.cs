/*
 * Waits, within a 10-second timeout, for the doors to go from closed to open: after one frame it
 * asserts they are closed, then waits until they are open plus one more frame.
 */
using System.Collections;
using NUnit.Framework;
using UI;
using UnityEngine;

namespace IntegrationTests.Steps
{
	public class WaitForDoorsStep : TestStep
	{
		public WaitForDoorsStep()
		{
			SetTimeout(10);
		}

		protected override IEnumerator InternalExecute()
		{
			yield return new YieldInstructions.WaitFrames(1);
			Assert.IsFalse(Doors.Instance.IsOpen, LocalAssertMessage("Door shouldn't be open now!"));
			yield return new WaitUntil(() => Doors.Instance.IsOpen);
			yield return new YieldInstructions.WaitFrames(1);
		}
	}
}
