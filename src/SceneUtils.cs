/*
 * Compares the active scene's name with SceneName enum member names, for one value, for any of
 * several, or for the player menu.
 */
using System.Linq;
using UnityEngine.SceneManagement;

public static class SceneUtils
{
    public static bool IsCurrentScene(SceneName sceneName)
    {
        return SceneManager.GetActiveScene().name.Equals(sceneName.ToString());
    }

    public static bool IsCurrentSceneAnyOf(params SceneName[] sceneNames)
    {
        string currentScene = SceneManager.GetActiveScene().name;
        // An empty sceneNames array yields false.
        return sceneNames.Any(x => x.ToString() == currentScene);
    }

    public static bool IsPlayerMenu()
    {
        return IsCurrentScene(SceneName.PlayerMenu);
    }

    public static bool IsPlayerMenu(UnityEngine.SceneManagement.Scene scene)
    {
        // Checks the given scene rather than the active one.
        return scene.name.Equals(SceneName.PlayerMenu.ToString());
    }

}
