/*
 * Starts loading a scene by its enum name, then waits in a sub-step until it is loaded, without
 * waiting for the doors to open.
 */
using System.Collections;
using UnityEngine.SceneManagement;

namespace IntegrationTests.Steps
{
    public class LoadSceneTestStep : TestStep
    {
        private readonly SceneName _sceneName;

        public LoadSceneTestStep(SceneName sceneName)
        {
            _sceneName = sceneName;
        }

        protected override IEnumerator InternalExecute()
        {
            SceneManager.LoadScene(_sceneName.ToString());
            yield return AddSubStep(new WaitSceneTestStep(_sceneName, false));
        }

        protected override string InternalParams => _sceneName.ToString();
    }
}
