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
            Placeholders.Create<EntryPoint>(setup: entry => Placeholders.Set(entry, "_inGameTestRunner", TestRunnerPrefab()));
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
            // The intro's canvas, where the game's own test scenario finds Canvas/GuestLogin.
            var intro = Placeholders.Create<IntroAnimator>(name: "Canvas", setup: i => i.gameObject.AddComponent<Canvas>());
            Place(Button(intro.transform, "GuestLogin", intro, nameof(IntroAnimator.LoginGuest)), 640f, 200f);
            Place(Button(intro.transform, "SocialLogin", intro, nameof(IntroAnimator.LoginSocial)), 640f, 100f);
            return Array.Empty<MonoInstaller>();
        }

        /// <summary>
        /// The name prompt laid out as the game's own test scenario finds it: Group/Panel/NamePrompt
        /// (the input field, NicknamePrompt's prompt window), Group/Panel/Confirm, and the gender
        /// buttons Group/PortraitMask/Man and Woman over the portraits.
        /// </summary>
        private static MonoInstaller[] NamePrompt()
        {
            InputField input = null;
            var prompt = Placeholders.Create<NicknamePrompt>(name: "NamePromptCanvas", setup: p =>
            {
                p.gameObject.AddComponent<Canvas>();
                var panel = Child(Child(p.transform, "Group"), "Panel");
                input = Placeholders.Create<InputField>(panel, name: "NamePrompt");
                input.textComponent = Placeholders.Create<Text>(input.transform, name: "Text");
                Placeholders.Set(p, "m_promptWindow", input.gameObject);
            });
            var group = prompt.transform.Find("Group");
            var portraits = Child(group, "PortraitMask");
            var male = GenderButton(portraits, "Man");
            var female = GenderButton(portraits, "Woman");
            var selector = Placeholders.Create<PortraitSelector>(portraits, setup: s =>
            {
                Placeholders.Set(s, "_maleImage", male.GetComponent<Image>());
                Placeholders.Set(s, "_femaleImage", female.GetComponent<Image>());
            });
            foreach (var (button, gender, pair) in new[] { (male, Genders.Male, female), (female, Genders.Female, male) })
            {
                Placeholders.Set(button, "m_gender", gender);
                Placeholders.Set(button, "m_namePromprt", prompt);
                Placeholders.Set(button, "m_pair", pair);
                Placeholders.Set(button, "m_portraitSelector", selector);
                button.gameObject.AddComponent<Button>().onClick.AddPersistentListener(button, nameof(NamePromptGenderButton.Choose));
            }
            var confirm = Button(input.transform.parent, "Confirm", prompt, nameof(NicknamePrompt.TryName));
            // Laid out apart on the screen, so a touch finds each of them.
            Place(male, 200f, 600f);
            Place(female, 400f, 600f);
            Place(input, 300f, 400f);
            Place(confirm, 300f, 250f);
            return Array.Empty<MonoInstaller>();

            // The button is its portrait's image; its fields are set here, not filled with placeholders.
            static NamePromptGenderButton GenderButton(Transform parent, string name)
            {
                var image = Placeholders.Create<Image>(parent, name: name);
                var button = image.gameObject.AddComponent<NamePromptGenderButton>();
                Placeholders.Set(button, "m_image", image);
                Placeholders.Set(button, "m_activeSprite", Placeholders.BlankSprite);
                Placeholders.Set(button, "m_inactiveSprite", Placeholders.BlankSprite);
                return button;
            }
        }

        /// <summary>
        /// Lays the object out at a place on the screen (pixels), as the scene's layout would, with an
        /// image where it has none, so that a touch there lands on it.
        /// </summary>
        public static T Place<T>(T part, float x, float y, float width = 160f, float height = 80f) where T : Component
        {
            if (part.GetComponent<Graphic>() == null)
            {
                var image = part.gameObject.AddComponent<Image>();
                if (part.GetComponent<Selectable>() is Selectable selectable)
                {
                    selectable.targetGraphic = image;
                }
            }
            part.transform.position = new Vector3(x, y, 0f);
            ((RectTransform)part.transform).sizeDelta = new Vector2(width, height);
            return part;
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
            // The tip shows on the doors' canvas, which is off while the doors are open.
            Placeholders.Get<Text>(doors, "_text").transform.SetParent(Placeholders.Get<Canvas>(doors, "_canvas").transform, false);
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
