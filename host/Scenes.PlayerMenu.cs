// Host (the engine's part): the PlayerMenu scene's objects, built in code.
using System;
using System.Linq;
using Installers;
using UI;
using UI.ShipInfo;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The menu with its tabs: ShipyardUI is the shipyard tab; the other tabs are PlayerMenuTab
        /// objects holding their screen. The installer hands the scene's objects to injection.
        /// </summary>
        private static MonoInstaller[] PlayerMenu()
        {
            MainCamera();
            // The menu's screens are drawn on its canvas.
            var menu = Placeholders.Create<PlayerMenu>(setup: m => m.gameObject.AddComponent<Canvas>());
            var shipyard = Placeholders.Create<ShipyardUI>(menu.transform, name: "ShipyardUI");
            foreach (var screen in new[] { typeof(CurrencyBar), typeof(UI.ShipPurchaseCategorySelector), typeof(FTFHighlighter) })
            {
                Placeholders.Create(screen, menu.transform);
            }
            Tab(menu, PlayerMenuTabType.Ffa, typeof(FFASetup));
            Tab(menu, PlayerMenuTabType.Tech, typeof(UI.TechTree.TechTree));
            Tab(menu, PlayerMenuTabType.Campaign, typeof(Campaigns.UI.CampaignsMenu));
            Tab(menu, PlayerMenuTabType.Social, typeof(FriendsList), typeof(Leaderboard));
            Tab(menu, PlayerMenuTabType.Options, typeof(Options));
            Tab(menu, PlayerMenuTabType.Profile, typeof(ProfileFormExt));

            // The menu bar that slides (m_mainBarTransform) in the bar that the flow hides (m_menuBar): its buttons in a row
            // along the top, the shipyard's and the tech tree's named as the game's own test scenarios find them.
            var bar = Placeholders.Get<RectTransform>(menu, "m_mainBarTransform");
            bar.name = "MainBar";
            bar.SetParent(Placeholders.Get<GameObject>(menu, "m_menuBar").transform, false);
            var buttons = new[] { "m_shipyardButton", "m_techTreeButton", "m_ffaButton", "_campaignsButton", "m_socialButton", "m_optionsButton", "_shopButton" };
            for (var i = 0; i < buttons.Length; i++)
            {
                var button = Placeholders.Get<Button>(menu, buttons[i]);
                button.transform.SetParent(bar, false);
                Place(button, 80f + 160f * i, 660f);
            }
            Placeholders.Get<Button>(menu, "m_shipyardButton").name = "Shipyard";
            Placeholders.Get<Button>(menu, "m_techTreeButton").name = "Research";

            AddShipyardParts(menu, shipyard);
            AddBattleParts(menu, shipyard);
            AddEconomyParts(menu, shipyard);
            AddSocialParts(menu);
            AddToolParts(menu);
            AddTutorialParts(menu);

            var installer = new GameObject("PlayerMenuInstaller").AddComponent<PlayerMenuInstaller>();
            Placeholders.Set(installer, "_playerMenu", menu);
            Placeholders.Set(installer, "_shipyardUi", shipyard);
            Placeholders.Set(installer, "_shipInfoPanel", Find<ShipInfoPanel>(menu));
            Placeholders.Set(installer, "_helpModuleDrag", Find<HelpModuleDrag>(menu));
            Placeholders.Set(installer, "_moduleUiHandler", Find<ModuleUIHandler>(menu));
            Placeholders.Set(installer, "_modulePicker", Find<ModulePicker>(menu));
            Placeholders.Set(installer, "_buildArea", Find<BuildArea>(menu));
            Placeholders.Set(installer, "_buildCamera", Find<BuildCamera>(menu));
            Placeholders.Set(installer, "_buildCameraController", Find<BuildCameraController>(menu));
            Placeholders.Set(installer, "_buildHelper", Find<BuildHelper>(menu));
            return new MonoInstaller[] { installer };
        }

        // The parts of the menu's screens, each in the file of its area.
        static partial void AddShipyardParts(PlayerMenu menu, ShipyardUI shipyard);
        static partial void AddBattleParts(PlayerMenu menu, ShipyardUI shipyard);
        static partial void AddEconomyParts(PlayerMenu menu, ShipyardUI shipyard);
        static partial void AddSocialParts(PlayerMenu menu);
        static partial void AddToolParts(PlayerMenu menu);
        static partial void AddTutorialParts(PlayerMenu menu);

        private static void Tab(PlayerMenu menu, PlayerMenuTabType type, params Type[] screens)
        {
            var tab = Placeholders.Create<PlayerMenuTab>(menu.transform, name: type.ToString(), setup: t => Placeholders.Set(t, "_type", type));
            foreach (var screen in screens)
            {
                Placeholders.Create(screen, tab.transform);
            }
            tab.gameObject.SetActive(false);
        }

        /// <summary>The scene's one object of that type, made beside the menu when no field made it.</summary>
        private static T Find<T>(PlayerMenu menu) where T : Component =>
            menu.GetComponentInChildren<T>(true) ?? Placeholders.Create<T>(menu.transform);

        private static Camera MainCamera()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            camera.orthographicSize = 10f;
            camera.transform.position = new Vector3(0, 0, -15f);
            return camera;
        }
    }
}
