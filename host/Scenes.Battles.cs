// Host (the engine's part): the battle scenes (RerollScene, PrepareMission, BattleScene) and the battle parts of the PlayerMenu, built in code.
using System;
using Campaign.UI;
using Monitors;
using UI;
using UI.Battle;
using UI.BattleSelection;
using UI.Buttons;
using UI.Reroll;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Each scene name gets a builder lambda, so a scene is laid out only when its builder
        /// runs, by passing the matching layout method below to Build.
        /// </summary>
        static partial void RegisterBattleScenes()
        {
            UnityEngine.SceneManagement.SceneManager.RegisterBuilder(nameof(SceneName.RerollScene), () => Build(RerollScene));
            UnityEngine.SceneManagement.SceneManager.RegisterBuilder(nameof(SceneName.PrepareMission), () => Build(PrepareMission));
            UnityEngine.SceneManagement.SceneManager.RegisterBuilder(nameof(SceneName.BattleScene), () => Build(BattleScene));
        }

        /// <summary>
        /// The opponent screen: the enemy's view, its rating, the fight button, the countdown and
        /// the three reroll buttons (paid, free from a chest, for an ad).
        /// </summary>
        private static MonoInstaller[] RerollScene()
        {
            // The reroll screen gets its own camera and one canvas, and every part below hangs
            // under that canvas.
            MainCamera();
            var canvas = new GameObject("RerollUI", typeof(RectTransform), typeof(Canvas));
            // The setup callback fills the reroll manager's _enemyView, _fightButton,
            // _enemyRatingText and _loadingGraphic with objects made under the manager itself.
            Placeholders.Create<RerollManager>(canvas.transform, setup: manager =>
            {
                Placeholders.Set(manager, "_enemyView", EnemyView(manager.transform));
                // The fight button sits in a Buttons child, which Layer turns into its own sorting
                // canvas at order 1, so the button draws over the rest of this screen.
                Placeholders.Set(manager, "_fightButton", UiButton(Layer(Child(manager.transform, "Buttons")), "Fight"));
                Placeholders.Set(manager, "_enemyRatingText", Placeholders.Create<Text>(manager.transform, name: "EnemyRating"));
                // The loading graphic is a bare GameObject with no visual component.
                Placeholders.Set(manager, "_loadingGraphic", new GameObject("Loading"));
            });
            Placeholders.Create<RerollTimer>(canvas.transform);
            // The paid, free and ad reroll buttons are all built the same way: a UiButton on the
            // canvas with its reroll component added, then passed to Fill.
            Placeholders.Fill(UiButton(canvas.transform, "Reroll").gameObject.AddComponent<RerollButton>(), 1);
            Placeholders.Fill(UiButton(canvas.transform, "FreeReroll").gameObject.AddComponent<FreeRerollButton>(), 1);
            Placeholders.Fill(UiButton(canvas.transform, "RerollForAd").gameObject.AddComponent<RerollForAdButton>(), 1);
            // No installers are returned for this scene.
            return Array.Empty<MonoInstaller>();
        }

        /// <summary>The campaign mission's briefing: the enemy, the recommended level, fight and back.</summary>
        private static MonoInstaller[] PrepareMission()
        {
            MainCamera();
            var canvas = new GameObject("MissionUI", typeof(RectTransform), typeof(Canvas));
            // The menu keeps the reference here because the buttons below are wired to its
            // StartBattle and AbortMission methods.
            var menu = Placeholders.Create<MissionPrepareMenu>(canvas.transform, setup: m =>
            {
                Placeholders.Set(m, "_enemyView", EnemyView(m.transform));
                Placeholders.Set(m, "_fightButton", UiButton(m.transform, "Fight"));
                Placeholders.Set(m, "_loadingGraphic", new GameObject("Loading"));
            });
            // This takes the first Button under the menu, inactive ones included. Abort is made on
            // the canvas and not under the menu, so it is never found here, and the fight button
            // from the setup callback is the one wired to StartBattle.
            menu.GetComponentInChildren<Button>(true).onClick.AddPersistentListener(menu, nameof(MissionPrepareMenu.StartBattle));
            UiButton(canvas.transform, "Abort").onClick.AddPersistentListener(menu, nameof(MissionPrepareMenu.AbortMission));
            return Array.Empty<MonoInstaller>();
        }

        /// <summary>
        /// The battle: the camera that follows both ships, the effect and projectile pools, the
        /// intro, the power meter, the battle UI with forfeit and speed buttons, the tips and the
        /// result window (it opens through its animator once the reward is in).
        /// </summary>
        private static MonoInstaller[] BattleScene()
        {
            // The camera controller drives the scene camera: it lives on that object.
            var camera = MainCamera();
            var cameraController = camera.gameObject.AddComponent<BattleCameraController>();
            Placeholders.Set(cameraController, "m_backgroundSprite", new GameObject("Background"));

            // The effect manager and projectile cache are plain objects, each set up by its
            // Catalogue method right after it is created.
            var effects = new GameObject("EffectManager").AddComponent<EffectManager>();
            Catalogue.ConfigureEffectManager(effects);
            var projectiles = new GameObject("ProjectileCache").AddComponent<ProjectileCache>();
            Catalogue.ConfigureProjectileCache(projectiles);

            // The intro gets its own world Animator and separate enemy and player SpriteRenderers,
            // each on a new object.
            Placeholders.Create<BattleIntro>(name: "BattleIntro", setup: intro =>
            {
                var world = new GameObject("IntroWorld").AddComponent<Animator>();
                Placeholders.Set(intro, "m_worldAnimator", world);
                Placeholders.Set(intro, "m_enemySprite", new GameObject("EnemySprite").AddComponent<SpriteRenderer>());
                Placeholders.Set(intro, "m_playerSprite", new GameObject("PlayerSprite").AddComponent<SpriteRenderer>());
            });
            Placeholders.Create<TipManager>();
            // The battle's start for the replay recorder.
            new GameObject("BattleStart").AddComponent<Utils.ReplayRecord.ReplayRecordEventHelper>();
            Placeholders.Create<DamageCounter>();

            var ui = new GameObject("UI", typeof(RectTransform), typeof(Canvas));
            // BattleUI is added only after its object is parented under the UI canvas with
            // worldPositionStays false, so it starts inside that canvas's layout.
            var battleUi = new GameObject("BattleUI", typeof(RectTransform));
            battleUi.transform.SetParent(ui.transform, false);
            battleUi.AddComponent<BattleUI>();
            // The power meter is named BattleHealthMeter, and its m_text is a Text child called
            // Power.
            Placeholders.Create<PowerMeter>(battleUi.transform, name: "BattleHealthMeter", setup: m => Placeholders.Set(m, "m_text", Placeholders.Create<Text>(m.transform, name: "Power")));
            UiButton(battleUi.transform, "Forfeit").gameObject.AddComponent<ForfeitButton>();
            // The speed button is kept in a variable only so it can be passed to Fill.
            var speed = UiButton(battleUi.transform, "BattleSpeed").gameObject.AddComponent<BattleSpeedButton>();
            Placeholders.Fill(speed, 1);

            BattleResult(ui.transform);
            return Array.Empty<MonoInstaller>();
        }

        /// <summary>
        /// The result window, at the path the in-game tests click (BattleResult/Bg/Mask/Contain/
        /// CanvasGroup/OkButton). Its behaviour is off and its content hidden until SetStats plays
        /// the open state, whose end shows it and starts the reward animation.
        /// </summary>
        private static void BattleResult(Transform parent)
        {
            // The window's object is created with a RectTransform so it can lie in the parent
            // canvas's UI layout.
            var go = new GameObject("BattleResult", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var bg = new GameObject("Bg", typeof(RectTransform));
            bg.transform.SetParent(go.transform, false);
            var content = bg.transform;
            // This builds a chain that goes one level deeper each pass. content starts at Bg, then
            // Mask goes under Bg, Contain under Mask and CanvasGroup under Contain, so content
            // ends as Bg/Mask/Contain/CanvasGroup.
            foreach (var name in new[] { "Mask", "Contain", "CanvasGroup" })
            {
                var child = new GameObject(name, typeof(RectTransform));
                child.transform.SetParent(content, false);
                content = child.transform;
            }
            // The deepest level gets the CanvasGroup component, and the OK button, its text and
            // the restart button all go inside it.
            content.gameObject.AddComponent<CanvasGroup>();
            var ok = UiButton(content, "OkButton");
            // The OK button starts non-interactable.
            ok.interactable = false;
            var okText = Placeholders.Create<Text>(ok.transform, name: "OkText");

            var animator = go.AddComponent<Animator>();
            go.AddComponent<ResultWindowOpener>();
            // Both victory states list ShowResult before StartAnimation. The behaviour is turned
            // on and Bg is shown first, so the popup is active by the time its reward animation
            // starts.
            animator.AddState("VictoryOpen", 0.5f, nameof(ResultWindowOpener.ShowResult), nameof(BattleResultPopup.StartAnimation));
            animator.AddState("MissionVictoryOpen", 0.5f, nameof(ResultWindowOpener.ShowResult), nameof(BattleResultPopup.StartAnimation));
            var popup = go.AddComponent<BattleResultPopup>();
            // The popup stays off until ShowResult turns it on.
            popup.enabled = false;
            Placeholders.Set(popup, "m_okButtonText", okText);
            Placeholders.Set(popup, "_restartButton", UiButton(content, "Restart"));
            // Fill runs after the two explicit Sets. Anything it leaves directly under the
            // window's root is moved into the content by the loop below.
            Placeholders.Fill(popup, 3);
            // The filled parts belong inside the window.
            for (var i = go.transform.childCount - 1; i >= 0; i--)
            {
                var child = go.transform.GetChild(i);
                if (child != bg.transform)
                {
                    child.SetParent(content, false);
                }
            }
            // In Unity UI a later sibling draws on top, so moving the button last puts it above
            // anything the loop moved into the content.
            ok.transform.SetAsLastSibling(); // the button lies over the window's other parts
            ok.onClick.AddPersistentListener(popup, nameof(BattleResultPopup.OkButtonPressed));
            // The path is relative to the window root. Restart was made in the content, so it is
            // at Bg/Mask/Contain/CanvasGroup/Restart, and the lookup runs before Bg is hidden.
            popup.transform.Find("Bg/Mask/Contain/CanvasGroup/Restart").GetComponent<Button>()
                .onClick.AddPersistentListener(popup, nameof(BattleResultPopup.RestartButtonPressed));
            // Bg is hidden last, after all wiring is done. ShowResult turns it on again.
            bg.SetActive(false);
        }

        private static PreBattleEnemyView EnemyView(Transform parent)
        {
            // Both the reroll screen and the mission briefing use this helper, so their enemy
            // views share the EnemyView name.
            return Placeholders.Create<PreBattleEnemyView>(parent, name: "EnemyView");
        }

        public static Transform Child(Transform parent, string name)
        {
            // Passing false to SetParent keeps the child's local layout values instead of keeping
            // its world position, so it lines up inside the parent.
            var child = new GameObject(name, typeof(RectTransform)).transform;
            child.SetParent(parent, false);
            return child;
        }

        /// <summary>A bar of buttons on its own canvas, above the screen's other graphics.</summary>
        private static Transform Layer(Transform bar)
        {
            // A nested Canvas with overrideSorting and sortingOrder 1 draws after parts left at
            // the default order 0. The same transform is returned so calls can be chained.
            var canvas = bar.gameObject.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = 1;
            return bar;
        }

        /// <summary>A button with its image as the target graphic, as the UI's buttons have.</summary>
        private static Button UiButton(Transform parent, string name)
        {
            var button = Placeholders.Create<Button>(parent, name: name);
            // Without a target graphic the button would have nothing to tint for its hover and
            // press states. The Image added here serves as that graphic.
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            return button;
        }

        /// <summary>
        /// The battle parts of the menu: the yard page's battle and win-streak buttons, the
        /// battle selection page (arena and class battles), the fleet battle setup and playback, the
        /// campaign map's sector and hexes, the menu bar buttons of those tabs, and the class battle
        /// and fleet monitors.
        /// </summary>
        static partial void AddBattleParts(PlayerMenu menu, ShipyardUI shipyard)
        {
            // The selection page is placed under the shipyard's tab control, taken from the
            // shipyard's _shipyardTabControl.
            var tabs = Placeholders.Get<ShipyardTabControl>(shipyard, "_shipyardTabControl").transform;
            var yard = shipyard.transform.Find("YardUI");
            // The battle button goes in YardUI/BottomNav. Its GoToBattleButton component is added
            // after Place returns the button.
            Place(UiButton(yard.Find("BottomNav"), "BattleButton"), 1100f, 80f).gameObject.AddComponent<GoToBattleButton>();
            Placeholders.Create<ClaimWinStreakRewardButton>(yard, name: "WinStreakReward", setup: claim =>
            {
                // The claim button's _content is a child object that also holds a ClaimWinStreak
                // button.
                var content = new GameObject("WinStreakContent", typeof(RectTransform));
                content.transform.SetParent(claim.transform, false);
                UiButton(content.transform, "ClaimWinStreak");
                Placeholders.Set(claim, "_content", content);
            });

            // The battle selection page: a carousel of two cards, arena and class battles, each
            // card holding its view.
            var selection = Placeholders.Create<BattleSelectionUi>(tabs, name: "BattleSelection", setup: s =>
            {
                // The scroll rect's content has to exist and be parented before the carousel gets
                // the grid layout, because the cards are parented to scroll.content.
                var scroll = new GameObject("Modes", typeof(RectTransform)).AddComponent<ScrollRect>();
                scroll.transform.SetParent(s.transform, false);
                scroll.content = new GameObject("Cards", typeof(RectTransform)).GetComponent<RectTransform>();
                scroll.content.SetParent(scroll.transform, false);
                var layout = scroll.content.gameObject.AddComponent<GridLayoutGroup>();
                // Each cell is 400 by 400. The two cards are placed 400 apart, at x 200 and 600,
                // one cell width each.
                layout.cellSize = new Vector2(400, 400);
                var carousel = scroll.gameObject.AddComponent<BattleSelectionCarousel>();
                Placeholders.Set(carousel, "_layout", layout);
                Placeholders.Set(s, "_carousel", carousel);
                // Card builds one carousel card named after its type, such as ArenaCard. The
                // card's Image and CanvasGroup are shared by its RatioView and its
                // BattleSelectionItem.
                BattleSelectionItem Card(BattleSelectionType type, float x)
                {
                    var card = new GameObject(type + "Card", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
                    card.transform.SetParent(scroll.content, false);
                    card.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, 0);
                    Placeholders.Set(card.AddComponent<UI.Controls.RatioView>(), "_canvasGroup", card.GetComponent<CanvasGroup>());
                    var item = card.AddComponent<BattleSelectionItem>();
                    Placeholders.Set(item, "_type", type);
                    Placeholders.Set(item, "_image", card.GetComponent<Image>());
                    return item;
                }
                var arenaCard = Card(BattleSelectionType.Arena, 200);
                var classCard = Card(BattleSelectionType.Class, 600);
                Placeholders.Set(s, "_arenaUi", Placeholders.Create<BattleSelectionArenaUi>(arenaCard.transform, name: "Arena", setup: a =>
                    Placeholders.Set(a, "_button", UiButton(a.transform, "ArenaBattle"))));
                Placeholders.Set(s, "_classUi", Placeholders.Create<BattleSelectionClassUi>(classCard.transform, name: "Class", setup: c =>
                {
                    // The class view keeps a reference back to its own card through _classItem.
                    Placeholders.Set(c, "_classItem", classCard);
                    Placeholders.Set(c, "_button", UiButton(c.transform, "ClassBattle"));
                    Placeholders.Set(c, "_infoButton", UiButton(c.transform, "ClassInfo"));
                    var prepare = new GameObject("ClassBattlePrepare");
                    prepare.transform.SetParent(c.transform, false);
                    var prepareMenu = prepare.AddComponent<ClassBattlePrepareMenu>();
                    // The prepare menu exists from the start but is switched off.
                    prepareMenu.enabled = false;
                    Placeholders.Set(c, "_classBattlePrepare", prepareMenu);
                }));
            });
            // The page is built in full and then left inactive.
            selection.gameObject.SetActive(false);

            FleetSetup(menu);
            FleetBattleTab(menu);
            CampaignMap(menu);
            // Each tuple pairs a PlayerMenu button field with the tab it opens. MenuBarButton
            // skips any field that is null or already has a tab button.
            foreach (var (field, tab) in new[] { ("m_shipyardButton", PlayerMenuTabType.Shipyard), ("m_ffaButton", PlayerMenuTabType.Ffa), ("_campaignsButton", PlayerMenuTabType.Campaign) })
            {
                MenuBarButton(menu, field, tab);
            }

            // Both monitors are parented under the menu.
            new GameObject("ClassBattleMonitor").AddComponent<ClassBattleMonitor>().transform.SetParent(menu.transform, false);
            new GameObject("FfaBattleMonitor").AddComponent<FfaBattleMonitor>().transform.SetParent(menu.transform, false);
        }

        /// <summary>A menu bar button that switches to its tab (unless another area already made it one).</summary>
        private static void MenuBarButton(PlayerMenu menu, string field, PlayerMenuTabType tab)
        {
            var button = Placeholders.Get<Button>(menu, field);
            // An existing PlayerPenuTabButton is kept as it is, so running this twice on the same
            // field adds no second one.
            if (button == null || button.GetComponent<PlayerMenuTabButton>() != null)
            {
                return;
            }
            var tabButton = button.gameObject.AddComponent<PlayerMenuTabButton>();
            Placeholders.Set(tabButton, "_tabs", tab);
            // The activate list is empty, so switching tabs turns on no extra objects.
            Placeholders.Set(tabButton, "_activate", new GameObject[0]);
        }

        /// <summary>
        /// The fleet setup screen: nine fleet slots, the ship offers (each named after its ship, e.g.
        /// FfaDart, with its Buy button) and the battle button.
        /// </summary>
        private static void FleetSetup(PlayerMenu menu)
        {
            // Passing true finds the setup even on an inactive object. If the menu has no
            // FFASetup, all the fleet setup wiring is skipped.
            var setup = menu.GetComponentInChildren<FFASetup>(true);
            if (setup == null)
            {
                return;
            }
            FleetSlots(Placeholders.Get<FFAFleetView>(setup, "m_fleetView"));
            var offer = Placeholders.Get<UI.FFA.FFAShipTemplate>(setup, "_shipTemplate");
            // The offer template gets NamedAfterShip, so every offer cloned from it renames itself
            // after its ship each frame.
            offer.gameObject.AddComponent<NamedAfterShip>();
            Placeholders.Get<Button>(offer, "_button").name = "Buy";
            var button = Placeholders.Get<Button>(setup, "m_ffaButton");
            button.name = "FfaBattle";
            // Besides being renamed FfaBattle, the fleet battle button is wired to
            // FFASetup.GoToBattle.
            button.onClick.AddPersistentListener(setup, nameof(FFASetup.GoToBattle));
        }

        private static void FleetSlots(FFAFleetView view)
        {
            var icons = new System.Collections.Generic.List<Image>();
            // This makes nine slots, Slot0 to Slot8, each with an Icon Image. The list follows
            // slot order, so index 0 is Slot0's icon.
            for (var i = 0; i < 9; i++)
            {
                var slot = new GameObject("Slot" + i, typeof(RectTransform));
                slot.transform.SetParent(view.transform, false);
                icons.Add(Placeholders.Create<Image>(slot.transform, name: "Icon"));
            }
            Placeholders.Set(view, "m_slotIcons", icons);
            // Both destroyed markers start hidden. The view must already hold m_destroyedIcon and
            // m_destroyedIconSlot0.
            Placeholders.Get<GameObject>(view, "m_destroyedIcon").SetActive(false);
            Placeholders.Get<GameObject>(view, "m_destroyedIconSlot0").SetActive(false);
        }

        /// <summary>The fleet battle's playback: four fleets, their flags, names and the rewards.</summary>
        private static void FleetBattleTab(PlayerMenu menu)
        {
            // The tab is named FfaBattle and its _type is set to match.
            var tab = Placeholders.Create<PlayerMenuTab>(menu.transform, name: nameof(PlayerMenuTabType.FfaBattle), setup: t => Placeholders.Set(t, "_type", PlayerMenuTabType.FfaBattle));
            Placeholders.Create<FFABattle>(tab.transform, setup: battle =>
            {
                // There are five views, names and containers, indexed 0 to 4. Each index gets its
                // own Fleet object, nine slots, a FleetName text and a Targets container holding a
                // Flag.
                var views = new FFAFleetView[5];
                var names = new Text[5];
                var containers = new RectTransform[5];
                for (var i = 0; i < 5; i++)
                {
                    views[i] = Placeholders.Create<FFAFleetView>(battle.transform, name: "Fleet" + i);
                    FleetSlots(views[i]);
                    names[i] = Placeholders.Create<Text>(views[i].transform, name: "FleetName");
                    containers[i] = new GameObject("Targets", typeof(RectTransform)).GetComponent<RectTransform>();
                    containers[i].SetParent(views[i].transform, false);
                    Placeholders.Create<Image>(containers[i], name: "Flag");
                }
                // The five colours line up with the fleet indices, so Fleet0 gets green and Fleet4
                // gets magenta.
                Placeholders.Set(battle, "m_teamColors", new[] { Color.green, Color.red, Color.blue, Color.yellow, Color.magenta });
                Placeholders.Set(battle, "m_fleetViews", views);
                Placeholders.Set(battle, "m_fleetNames", names);
                Placeholders.Set(battle, "m_fleetIconContainers", containers);
                Placeholders.Set(battle, "m_rewardsButton", UiButton(battle.transform, "FfaRewards"));
                Placeholders.Set(battle, "m_seenRewardsButton", UiButton(battle.transform, "FfaDone"));
                // The attack icon is a hidden template.
                var attack = Placeholders.Create<Image>(battle.transform, name: "AttackIcon");
                attack.gameObject.SetActive(false);
                Placeholders.Set(battle, "m_attackIconTemplate", attack);
            });
            // The battle is looked up after creation because the wiring below reads fields that
            // are set during setup.
            var ffaBattle = tab.GetComponentInChildren<FFABattle>(true);
            Placeholders.Get<Button>(ffaBattle, "m_rewardsButton").onClick.AddPersistentListener(ffaBattle, nameof(FFABattle.ShowRewards));
            // The done button belongs to the rewards view, which shows after the playback.
            Placeholders.Get<Button>(ffaBattle, "m_seenRewardsButton").transform.SetParent(Placeholders.Get<GameObject>(ffaBattle, "m_rewardsUI").transform, false);
            // The slot template is hidden, and so is the tab itself.
            Placeholders.Get<UI.FFA.FFASlotTemplate>(ffaBattle, "_slotTemplate").gameObject.SetActive(false);
            tab.gameObject.SetActive(false);
        }

        /// <summary>
        /// The campaign map: one sector per campaign group, laid out in a row, with hexes for the
        /// missions (Mission_m1 ...) and rewards (Reward_r1 ...).
        /// </summary>
        private static void CampaignMap(PlayerMenu menu)
        {
            // If the menu has no campaigns menu, the map setup is skipped.
            var campaigns = menu.GetComponentInChildren<Campaigns.UI.CampaignsMenu>(true);
            if (campaigns == null)
            {
                return;
            }
            var content = Placeholders.Get<RectTransform>(campaigns, "_sectorsContent");
            // The layout group is added only if it is missing, so there is never a second one.
            // This lays sectors out in a row.
            if (content.GetComponent<HorizontalLayoutGroup>() == null)
            {
                content.gameObject.AddComponent<HorizontalLayoutGroup>();
            }
            // Hex builds one hex prefab with an Image as _hexImage, plus an Index text and a
            // Content image. Only when named is true does it add NamedAfterHex.
            GameObject Hex(string name, bool named)
            {
                return Placeholders.Prefab<Campaign.SimpleHex>(name: name, setup: hex =>
                {
                    Placeholders.Set(hex, "_hexImage", hex.gameObject.AddComponent<Image>());
                    Placeholders.Create<Text>(hex.transform, name: "Index");
                    Placeholders.Create<Image>(hex.transform, name: "Content");
                    if (named)
                    {
                        hex.gameObject.AddComponent<NamedAfterHex>();
                    }
                }).gameObject;
            }
            var sector = Placeholders.Prefab<Campaigns.UI.CampaignGroupPanel>(name: "CampaignSector", setup: panel =>
            {
                // The panel's object also gets a RectTransform and a LayoutElement.
                panel.gameObject.AddComponent<RectTransform>();
                panel.gameObject.AddComponent<LayoutElement>();
                Placeholders.Set(panel, "_hexPrefab", Hex("RewardHex", true));
                Placeholders.Set(panel, "_missionHexPrefab", Hex("MissionHex", true));
                // Each connector and corner field gets its own unnamed hex prefab, all called
                // Connector, so the panel holds four separate prefabs.
                foreach (var connector in new[] { "_hexConnectorPrefab", "_hexConnectorLockPrefab", "_hexCornerPrefab", "_hexCornerLockPrefab" })
                {
                    Placeholders.Set(panel, connector, Hex("Connector", false));
                }
            });
            // The campaigns menu's sector prefab is the built panel's object.
            Placeholders.Set(campaigns, "_campaignSectorPrefab", sector.gameObject);
        }
    }

    /// <summary>
    /// Stands for the result window's open clip: it switches the window's behaviour on and shows
    /// its content, before the clip's StartAnimation event.
    /// </summary>
    public class ResultWindowOpener : MonoBehaviour
    {
        /// <summary>
        /// Both victory states call this. It needs the BattleResultPopup on the same object and a
        /// Bg child of the window, or the lookups fail.
        /// </summary>
        public void ShowResult()
        {
            GetComponent<BattleResultPopup>().enabled = true;
            transform.Find("Bg").gameObject.SetActive(true);
        }
    }

    /// <summary>Names a fleet ship offer after its ship (FfaDart), so a tap can name it.</summary>
    public class NamedAfterShip : MonoBehaviour
    {
        /// <summary>
        /// LateUpdate runs each frame after the Update calls, so the name follows the ship name
        /// text whenever it changes. If the text is empty or missing, the name is left as it is.
        /// </summary>
        private void LateUpdate()
        {
            var text = Placeholders.Get<Text>(GetComponent<UI.FFA.FFAShipTemplate>(), "_shipName")?.text;
            if (!string.IsNullOrEmpty(text))
            {
                // The markup tags are removed, the text is trimmed and only the first word is
                // kept. For example, "<b>Dart</b> Mk2" becomes "Dart Mk2", then "Dart", and the
                // name becomes FfaDart.
                name = "Ffa" + System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", "").Trim().Split(' ')[0];
            }
        }
    }

    /// <summary>Names a campaign hex after its mission or reward (Mission_m1, Reward_r1).</summary>
    public class NamedAfterHex : MonoBehaviour
    {
        /// <summary>
        /// This runs every frame, like NamedAfterShip, so a hex renames itself once its settings
        /// are assigned.
        /// </summary>
        private void LateUpdate()
        {
            var mission = GetComponent<Campaigns.UI.CampaignMissionButton>()?.Settings?.Id;
            var reward = GetComponent<Campaigns.UI.CampaignRewardButton>()?.Settings?.Id;
            // A mission id wins over a reward id, and the object is renamed only when one of the
            // two is set. For example, a mission with id m1 gives Mission_m1.
            if (mission != null)
            {
                name = "Mission_" + mission;
            }
            else if (reward != null)
            {
                name = "Reward_" + reward;
            }
        }
    }
}
