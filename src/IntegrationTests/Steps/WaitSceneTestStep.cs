/*
 * Waits, within 15 seconds, until a scene load is reported or the named scene is current, then, if
 * asked, until the doors are open.
 */
using System.Collections;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IntegrationTests.Steps
{
	public class WaitSceneTestStep : TestStep
	{
		private readonly SceneName _sceneName;
		private readonly bool _waitForDoors;

		public WaitSceneTestStep(SceneName sceneName, bool waitForDoors = true)
		{
			_sceneName = sceneName;
			_waitForDoors = waitForDoors;
			SetTimeout(15);
		}
		
		protected override IEnumerator InternalExecute()
		{
			var completed = false;

			void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
			{
				completed = true;
			}

			SceneManager.sceneLoaded += HandleSceneLoaded;
			// Any sceneLoaded event ends the wait, whichever scene it is for; the current-scene
			// check covers a load that finished before the handler was subscribed.
			yield return new WaitUntil(() => completed || SceneUtils.IsCurrentScene(_sceneName));
			SceneManager.sceneLoaded -= HandleSceneLoaded;

			if (_waitForDoors)
			{
				yield return null;
				if (!Doors.Instance.IsOpen)
				{
					yield return AddSubStep(new WaitForDoorsStep());
				}
				yield return null;
			}
		}

		protected override string InternalParams => $"{_sceneName}, {_waitForDoors}";
	}
}
