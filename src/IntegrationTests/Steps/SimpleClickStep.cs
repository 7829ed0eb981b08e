/*
 * Clicks the screen centre of a target, found either as a component of type T or as a GameObject
 * matched by a path mask. Each variant asserts that the target was found, then simulates the click
 * through the step's TestInput.
 */
using System.Collections;
using Extensions;
using IntegrationTests.Finders;
using NUnit.Framework;
using UnityEngine;
using Object = UnityEngine.Object;

namespace IntegrationTests.Steps
{
	public class SimpleClickStep<T> : TestStep where T : MonoBehaviour
	{
		private readonly IFinder<T> _finder;

		public SimpleClickStep(IFinder<T> finder)
		{
			_finder = finder;
		}

		protected override IEnumerator InternalExecute()
		{
			var component = _finder.Find(this);
			// The message names T, so a failure shows which component type was missing.
			Assert.IsTrue(component != null, LocalAssertMessage(typeof(T).GetRealTypeName() + " not found"));
			var clickPosition = Utils.PointerHelper.GetScreenCoordinatesOfCenter(component.GetComponent<Transform>());
			yield return TestInput.ClickSimulation(clickPosition);
		}
	}

	/// <summary>
	/// Non-generic variant whose description and not-found message show the finder's mask.
	/// </summary>
	public class SimpleClickStep : TestStep
	{
		private readonly GameObjectFinder _finder;

		public SimpleClickStep(string path) : this(Finder.GameObject(path))
		{
		}

		public SimpleClickStep(GameObjectFinder finder)
		{
			_finder = finder;
		}

		protected override IEnumerator InternalExecute()
		{
			var o = _finder.Find(this);
			Assert.IsTrue(o != null, LocalAssertMessage("GameObject '" + _finder.Mask + "' not found"));
			var clickPosition = Utils.PointerHelper.GetScreenCoordinatesOfCenter(o.GetComponent<Transform>());
			yield return TestInput.ClickSimulation(clickPosition);
		}

		protected override string InternalParams => _finder.Mask;
	}
}
