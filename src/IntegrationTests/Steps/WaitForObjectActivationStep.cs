using System.Collections;
using NUnit.Framework;
using UnityEngine;

namespace IntegrationTests.Steps
{
	public class WaitForObjectActivationStep : TestStep
	{
		private readonly string _path;

		public WaitForObjectActivationStep(string objectPath)
		{
			_path = objectPath;
		}

		protected override IEnumerator InternalExecute()
		{
			var go = GameObject.Find(_path);
			// GameObject.Find returns only active objects, so an inactive object fails here.
			Assert.IsTrue(go != null, LocalAssertMessage("Object '" + _path + "' not found"));
			while (true)
			{
				if (go == null)
				{
					Assert.Fail(LocalAssertMessage("Object '" + _path + "' was destroyed"));
				}
				if (go.activeInHierarchy)
				{
					break;
				}
				yield return null;
			}
			// Two extra frames let the activated object finish its first updates.
			yield return null;
			yield return null;
		}

		protected override string InternalParams => _path;
	}
}
