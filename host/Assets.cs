// Host (the engine's part): the assets and prefabs that the project's scenes and Resources would hold, built in code.
using System;
using System.Linq;
using Data;
using Installers;
using IO;
using Operations;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils.GamesService;
using Zenject;
using Object = UnityEngine.Object;

namespace Host
{
    public static partial class Assets
    {
        public static void Register()
        {
            Catalogue.RegisterResources();
            Resources.Register("ProjectContext", ProjectContextPrefab());
            Resources.Register("EventSystem", EventSystemPrefab("EventSystem"));
            Resources.Register("SubstituteEventSystem", EventSystemPrefab("SubstituteEventSystem"));
            // The games service's achievements: each of the game's achievements under its own id on every platform.
            Resources.Register("GamesService", Placeholders.Prefab<GamesServiceController>(setup: controller => JsonUtility.FromJsonOverwrite(
                Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    achievementsData = global::Achievements.achievements.Select(a => new
                    {
                        internalId = a.id,
                        platforms = Enum.GetValues(typeof(GamesServicePlatform)).Cast<GamesServicePlatform>().Select(p => new { platform = p, externalId = a.id }),
                    }),
                }), controller)).gameObject);
            Resources.Placeholder = (path, type) =>
                type == typeof(Sprite) ? Placeholders.BlankSprite
                : typeof(Component).IsAssignableFrom(type) ? Placeholders.Prefab(type, name: path)
                : null;
        }

        private static GameObject EventSystemPrefab(string name)
        {
            EngineLoop.BeginPrefab();
            try
            {
                return new GameObject(name, typeof(EventSystem), typeof(CustomInputModule));
            }
            finally
            {
                EngineLoop.EndPrefab();
            }
        }

        /// <summary>
        /// The ProjectContext prefab with ProjectInstaller and the prefabs and assets of its fields.
        /// </summary>
        private static GameObject ProjectContextPrefab()
        {
            var settings = ScriptableObject.CreateInstance<Settings>();
            settings.bundleIdHACK = Application.identifier;
            settings.bundleVersionCode = "1";
            settings.applicationVersionHACK = Application.version;
            var visualSettings = ScriptableObject.CreateInstance<VisualSettingsAsset>();
            Placeholders.Set(settings, "_visualSettings", visualSettings);
            Placeholders.Set(settings, "_galaxyExploration", ScriptableObject.CreateInstance<GalaxyExploration.GalaxyExplorationAsset>());
            Placeholders.Set(settings, "_classBattles", ScriptableObject.CreateInstance<Data.Matchmaking.ClassBattlesAsset>());
            Placeholders.Set(settings, "_exchangeSettings", ScriptableObject.CreateInstance<Data.Purchases.ExchangeSettingsAsset>());
            AssetData.Apply(settings, visualSettings, Placeholders.Get<ScriptableObject>(settings, "_galaxyExploration"),
                Placeholders.Get<ScriptableObject>(settings, "_classBattles"), Placeholders.Get<ScriptableObject>(settings, "_exchangeSettings"));

            EngineLoop.BeginPrefab();
            try
            {
                var go = new GameObject("ProjectContext");
                var context = go.AddComponent<ProjectContext>();
                var installer = go.AddComponent<ProjectInstaller>();
                context.Installers.Add(installer);
                foreach (var name in new[]
                         {
                             "_vkErrors", "_vkApi", "_serverManager", "_localizer", "_biller", "_battleManager", "_shipyard",
                             "_notificationController", "_galaxyRenderer", "_audioManager", "_tutorialManager"
                         })
                {
                    var field = typeof(ProjectInstaller).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    field.SetValue(installer, Placeholders.Create(field.FieldType));
                }
                Placeholders.Set(installer, "_popupManager", PopupManagerPrefab());
                ConfigureShipyard(installer);
                ConfigureBattles(installer);
                ConfigureEconomy(installer);
                ConfigureSocial(installer);
                ConfigureTools(installer);
                var audio = Placeholders.Get<Audio.AudioManager>(installer, "_audioManager");
                var channels = Enum.GetValues(typeof(Audio.Channel)).Cast<Audio.Channel>().ToList();
                Placeholders.Set(audio, "_mixerChannels", channels);
                Placeholders.Set(audio, "_mixerGroups", channels.Select(c => new UnityEngine.Audio.AudioMixerGroup { name = c.ToString() }).ToList());
                Placeholders.Set(installer, "_firstTimeFlow", FirstTimeFlowPrefab());
                ConfigureTutorial(installer);
                AddPopupButtons(installer);
                Placeholders.Set(installer, "_visualSettings", visualSettings);
                Placeholders.Set(installer, "_scriptableObjects", new ScriptableObject[]
                {
                    settings, Catalogue.BuildBlueprintDatabase(), Catalogue.BuildModuleDatabase(), ImageFactoryAsset()
                });
                return go;
            }
            finally
            {
                EngineLoop.EndPrefab();
            }
        }

        // The project prefabs' settings, each in the file of its area.
        static partial void ConfigureShipyard(ProjectInstaller installer);
        static partial void ConfigureBattles(ProjectInstaller installer);
        static partial void ConfigureEconomy(ProjectInstaller installer);
        static partial void ConfigureSocial(ProjectInstaller installer);
        static partial void ConfigureTools(ProjectInstaller installer);
        static partial void ConfigureTutorial(ProjectInstaller installer);

        /// <summary>The icon factory with its icon prefabs; its sprites are missing art.</summary>
        private static ImageFactory ImageFactoryAsset()
        {
            var factory = ScriptableObject.CreateInstance<ImageFactory>();
            Placeholders.Fill(factory, 3);
            return factory;
        }

        private static Popup[] PopupPrefabs(ProjectInstaller installer) =>
            Placeholders.Get<Popup[]>(Placeholders.Get<PopupManager>(installer, "_popupManager"), "_popupPrefabs");

        /// <summary>The popup prefab of type T among PopupManager's prefabs (one per type).</summary>
        private static T PopupPrefab<T>(ProjectInstaller installer) where T : Popup => PopupPrefabs(installer).OfType<T>().Single();

        /// <summary>Puts in place of the blank popup prefab of type T the one that build makes.</summary>
        private static void ReplacePopupPrefab<T>(ProjectInstaller installer, Func<T> build) where T : Popup
        {
            var prefabs = PopupPrefabs(installer);
            prefabs[Array.FindIndex(prefabs, p => p is T)] = build();
        }

        /// <summary>
        /// Each popup prefab's buttons: one per public method without parameters that its class offers its
        /// buttons and no button of the prefab calls yet (OnYesButton is "Yes", OnButton "Ok", Accept "Accept"), and "Close" where the class has no
        /// answer or close button of its own, nor closes on a tap. The loading and tutorial popups have theirs.
        /// </summary>
        private static void AddPopupButtons(ProjectInstaller installer)
        {
            var manager = Placeholders.Get<PopupManager>(installer, "_popupManager");
            var popups = PopupPrefabs(installer).Concat(typeof(PopupManager)
                .GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
                .Where(f => typeof(Popup).IsAssignableFrom(f.FieldType)).Select(f => (Popup)f.GetValue(manager)));
            foreach (var popup in popups.Where(p => p != null && !(p is LoadingPopup) && !(p is TutorialPopup)).Distinct())
            {
                var methods = popup.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
                    .Where(m => m.ReturnType == typeof(void) && m.GetParameters().Length == 0 && !m.IsSpecialName
                                && typeof(Popup).IsAssignableFrom(m.DeclaringType) && m.GetBaseDefinition().DeclaringType != typeof(Popup))
                    .Select(m => m.Name).ToList();
                var buttons = popup.GetComponentsInChildren<UnityEngine.UI.Button>(true);
                var wired = buttons.SelectMany(b => Enumerable.Range(0, b.onClick.GetPersistentEventCount()).Select(b.onClick.GetPersistentMethodName));
                foreach (var method in methods.Except(wired))
                {
                    var name = method.StartsWith("On") && method.EndsWith("Button") ? method.Substring(2, method.Length - 8) : method;
                    EnsureButton(popup, name == "" ? "Ok" : name, method);
                }
                var closes = new[] { "Cancel", "OnNoButton", "OnButton", "_closeButton", "CloseButton", "OkButton", "_noButton", "_cancelButton" };
                // The update, error and login conflict popups must be answered.
                var mustAnswer = !popup.CloseOnEscapePressed || popup is LoginConflictPopup;
                if (!mustAnswer && !(popup is IPointerClickHandler) && !methods.Concat(buttons.Select(b => b.name)).Any(closes.Contains))
                {
                    EnsureButton(popup, "Close", nameof(Popup.Close));
                }
            }
        }

        private static PopupManager PopupManagerPrefab()
        {
            var popups = Placeholders.Create<PopupManager>(setup: manager =>
            {
                Placeholders.Set(manager, "m_loadingPopup", Placeholders.Create<LoadingPopup>(manager.transform));
                Placeholders.Set(manager, "_popupPrefabs", typeof(Popup).Assembly.GetTypes()
                    .Where(t => typeof(Popup).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                    .Select(t => (Popup)Placeholders.Prefab(t))
                    .ToArray());
            });
            // The popups' canvases draw over the scenes' (the error popups over the others), so a touch reaches the popup on top.
            foreach (var (field, order) in new[] { ("_normalCanvas", 10), ("_errorCanvas", 20) })
            {
                Placeholders.Get<RectTransform>(popups, field).gameObject.AddComponent<Canvas>().sortingOrder = order;
            }
            return popups;
        }

        private static FirstTimeFlow FirstTimeFlowPrefab()
        {
            return Placeholders.Create<FirstTimeFlow>(setup: flow =>
                // Battle1 and Battle2 meet the one-gun Drone, Battle3 the two-gun Dart, as the ships the flow builds can beat.
                Placeholders.Set(flow, "m_enemyShips", new[] { "enemy1_drone", "enemy1_drone", "enemy2_dart" }
                    .Select(name => Resources.Load<TextAsset>("EnemyShips/" + name)).ToArray()));
        }
    }
}
