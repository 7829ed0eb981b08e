/*
 * Syncs achievements and, when the intro has not yet been shown, switches to the intro scene
 * unless it is already the current scene. It completes within the same call.
 */
using UI;
using UnityEngine;

namespace Operations
{
    public class AchievementsSynchronization : AbstractOperation
    {
        protected override void StartOperationInternal()
        {
            BehaviourSingleton<Achievements>.Instance.SyncAchievements();
            TryToStartNextScene();
            // Completes right away and does not wait for the scene change.
            CompleteOperation();
        }

        private static void TryToStartNextScene()
        {
            // A missing IntroShown key reads as 0, so a fresh install goes to the intro.
            if (PlayerPrefs.GetInt("IntroShown") != 0)
            {
                return;
            }

            if (!SceneUtils.IsCurrentScene(SceneName.IntroScene))
            {
                BehaviourSingleton<Doors>.Instance.CloseAndChangeScene(SceneName.IntroScene, null);
            }
        }
    }
}
