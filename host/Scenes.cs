// Host (the engine's part): each scene's objects, as the engine's scene files would hold them, built in code.
using System;
using System.Linq;
using System.Reflection;
using Data;
using JetBrains.Annotations;
using Operations;
using Tracking;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Zenject;
using Object = UnityEngine.Object;

namespace Host
{
    public static partial class Scenes
    {
        public static void Register()
        {
            SceneManager.RegisterBuilder(nameof(SceneName.LoadShipyard), () => Build(LoadShipyard));
            SceneManager.RegisterBuilder(nameof(SceneName.IntroScene), () => Build(IntroScene));
            SceneManager.RegisterBuilder(nameof(SceneName.NamePrompt), () => Build(NamePrompt));
            SceneManager.RegisterBuilder(nameof(SceneName.PlayerMenu), () => Build(PlayerMenu));
            RegisterBattleScenes();
            RegisterShopScenes();
        }

        // The battle scenes (RerollScene, PrepareMission, BattleScene) and the BlackMarket scene,
        // each in the file of its area.
        static partial void RegisterBattleScenes();
        static partial void RegisterShopScenes();

        /// <summary>
        /// Every scene has a SceneContext, which runs once its objects stand, and a DoorOpener.
        /// </summary>
        private static void Build(Func<MonoInstaller[]> buildObjects)
        {
            var context = new GameObject("SceneContext").AddComponent<SceneContext>();
            context.Installers.AddRange(buildObjects());
            new GameObject("DoorOpener").AddComponent<DoorOpener>();
            context.Run();
        }

        private static MonoInstaller[] LoadShipyard()
        {
            Placeholders.Create<EntryPoint>(setup: entry => Placeholders.Set(entry, "_inGameTestRunner",
                Placeholders.Create<IntegrationTests.InGameTestRunner>(entry.transform, setup: runner =>
                    Placeholders.Set(runner, "_linePrefab", Placeholders.Prefab<IntegrationTests.InGameTestLine>(setup: line =>
                    {
                        Placeholders.Create<Text>(line.transform);
                        Placeholders.Create<Button>(line.transform);
                    })))));
            var singletons = new GameObject("SingletonManager").AddComponent<SingletonManager>();
            Placeholders.Set(singletons, "_singletones", new[]
            {
                DoorsPrefab(),
                Placeholders.Prefab<Achievements>().gameObject,
                Placeholders.Prefab<AnalyticsManager>().gameObject,
                Placeholders.Prefab<TrackPermissions>().gameObject,
            });

            var operations = new GameObject("OperationsManager").AddComponent<OperationsManager>();
            Placeholders.Create<LoadRemoteSettingsOperation>(operations.transform);
            Placeholders.Create<ValidateTermsOfUseOperation>(operations.transform);
            Placeholders.Create<CheckVersionOperation>(operations.transform);
            Placeholders.Create<InitTrackerManagerOperation>(operations.transform, setup: trackers =>
            {
                Placeholders.Set(trackers, "_trackerManager", TrackerManagerPrefab());
                Placeholders.Set(trackers, "_rootForManager", singletons.transform);
            });
            Placeholders.Create<GameServiceInitOperation>(operations.transform);
            Placeholders.Create<LoginOperation>(operations.transform);
            Placeholders.Create<AchievementsSynchronization>(operations.transform);
            return Array.Empty<MonoInstaller>();
        }

        private static MonoInstaller[] IntroScene()
        {
            var intro = Placeholders.Create<IntroAnimator>();
            Button(intro.transform, "GuestLogin", intro, nameof(IntroAnimator.LoginGuest));
            Button(intro.transform, "SocialLogin", intro, nameof(IntroAnimator.LoginSocial));
            return Array.Empty<MonoInstaller>();
        }

        private static MonoInstaller[] NamePrompt()
        {
            var prompt = Placeholders.Create<NicknamePrompt>();
            var window = Placeholders.Get<GameObject>(prompt, "m_promptWindow");
            window.AddComponent<InputField>();
            window.name = "Nickname";
            var male = Placeholders.Create<NamePromptGenderButton>(window.transform, name: "Male");
            var female = Placeholders.Create<NamePromptGenderButton>(window.transform, name: "Female");
            foreach (var (button, gender, pair) in new[] { (male, Genders.Male, female), (female, Genders.Female, male) })
            {
                Placeholders.Set(button, "m_gender", gender);
                Placeholders.Set(button, "m_namePromprt", prompt);
                Placeholders.Set(button, "m_pair", pair);
                button.gameObject.AddComponent<Button>().onClick.AddPersistentListener(button, nameof(NamePromptGenderButton.Choose));
            }
            Button(window.transform, "Confirm", prompt, nameof(NicknamePrompt.TryName));
            return Array.Empty<MonoInstaller>();
        }

        public static Button Button(Transform parent, string name, Object target, string method)
        {
            var button = Placeholders.Create<Button>(parent, name: name);
            button.onClick.AddPersistentListener(target, method);
            return button;
        }

        /// <summary>
        /// The doors that cover every scene change; the animation events of their two states end
        /// the closing and the opening.
        /// </summary>
        private static GameObject DoorsPrefab()
        {
            var doors = Placeholders.Prefab<Doors>();
            var animator = Placeholders.Get<Animator>(doors, "_animator");
            animator.gameObject.AddComponent<DoorAnimatorCallback>();
            animator.AddState("DoorsClose", 0.5f, nameof(DoorAnimatorCallback.OnClose));
            animator.AddState("DoorsOpen", 0.5f, nameof(DoorAnimatorCallback.OnStartOpening), nameof(DoorAnimatorCallback.OnEndOpening));
            return doors.gameObject;
        }

        private static TrackerManager TrackerManagerPrefab()
        {
            var manager = Placeholders.Prefab<TrackerManager>();
            EngineLoop.BeginPrefab();
            try
            {
                foreach (var tracker in new[] { typeof(DevToDevTracker), typeof(FirebaseTracker), typeof(UnityAnalyticsTracker), typeof(AppsFlyerTracker) })
                {
                    Placeholders.Create(tracker, manager.transform);
                }
            }
            finally
            {
                EngineLoop.EndPrefab();
            }
            return manager;
        }
    }
}
