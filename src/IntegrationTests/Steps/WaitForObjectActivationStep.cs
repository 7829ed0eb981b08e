/*
 * Waits until the object at a path becomes active, polling once per frame and failing if it is
 * missing or gets destroyed, then lets two more frames pass.
 */
using System.Collections;
using Extensions;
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
			var go = FindIncludingInactive(_path);
			// The lookup also covers inactive scene objects, so the step can wait for their activation.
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
			yield return null;
			yield return null;
		}

		protected override string InternalParams => _path;

		/// <summary>
		/// GameObject.Find returns only active objects, so the fallback scans every loaded
		/// Transform and skips those whose scene is invalid, such as assets.
		/// </summary>
		private static GameObject FindIncludingInactive(string path)
		{
			var go = GameObject.Find(path);
			if (go != null)
				return go;
			foreach (var t in Resources.FindObjectsOfTypeAll<Transform>())
			{
				if (!t.gameObject.scene.IsValid())
					continue;
				var full = "/" + t.GetPath();
				// With a full path of '/Root/Canvas/Button', '/Root/Canvas/Button' matches exactly
				// and 'Canvas/Button' matches by suffix; the first match found wins.
				if (path.StartsWith("/") ? full == path : full.EndsWith("/" + path))
					return t.gameObject;
			}
			return null;
		}
	}
}
