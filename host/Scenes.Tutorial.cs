// Host (the engine's part): the player menu's tutorial parts as the scene sets them.
using System.Collections.Generic;
using System.Linq;
using Campaign.Settings;
using Tutorial;
using Tutorial.Scenarios;
using Tutorial.Situational;
using Tutorial.Situational.ModuleUpgrades;
using UI;
using UI.BattleSelection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The guided-drag hand (HelpModuleDrag) is drawn over the module button it points at; like any
        /// pointer graphic it takes no touches, so the player's finger reaches the button beneath it.
        /// The first-time flow's highlighter points at the scene's own buttons: the hand goes to the
        /// button of each step, and the pulsar ("Pulsar") glows over the target its key names, taking no touches either.
        /// </summary>
        static partial void AddTutorialParts(PlayerMenu menu)
        {
            Placeholders.Get<Image>(Find<HelpModuleDrag>(menu), "_image").raycastTarget = false;

            var shipyard = Find<ShipyardUI>(menu);
            var buildUi = Placeholders.Get<BuildUi>(shipyard, "_buildUi");
            var battle = menu.GetComponentsInChildren<Button>(true).FirstOrDefault(b => b.name == "BattleButton");
            var targets = new (string key, string field, Component target)[]
            {
                ("buyship", "m_addShipButton", Placeholders.Get<Component>(shipyard, "_buyShipButton")),
                ("buybutton", "m_buyButton", Placeholders.Get<Button>(Placeholders.Get<BuyUI>(shipyard, "_buyUI"), "_buyButton")),
                ("buildbutton", "m_buildButton", Placeholders.Get<Button>(shipyard, "m_editButton")),
                ("battlebutton", "m_fithButton", battle),
                ("techtree", "m_techtreeButton", Placeholders.Get<Button>(menu, "m_techTreeButton")),
                ("shipyard", "m_goToShipYardButton", Placeholders.Get<Button>(menu, "m_shipyardButton")),
                ("buildAccept", "m_costPanelAcceptButton", Placeholders.Get<Button>(buildUi, "_acceptButton")),
                ("buySlot", null, Placeholders.Get<Button>(shipyard, "m_unlockSlotButton")),
                ("rightArrow", null, Placeholders.Get<Button>(shipyard, "m_yardRightButton")),
                ("ffa", null, Placeholders.Get<Button>(menu, "m_ffaButton")),
            };
            var highlighter = Find<FTFHighlighter>(menu);
            foreach (var (_, field, target) in targets.Where(t => t.field != null && t.target != null))
            {
                var blank = Placeholders.Get<GameObject>(highlighter, field);
                if (blank != null && blank != target.gameObject)
                {
                    Object.DestroyImmediate(blank);
                }
                Placeholders.Set(highlighter, field, target.gameObject);
            }
            Placeholders.Set(highlighter, "_settings", targets.Where(t => t.target != null).Select(t => new TutorialPulsarSettings
            {
                Key = t.key, Target = (RectTransform)t.target.transform, Color = Color.white, Size = new Vector2(160f, 160f),
            }).ToArray());
            var pulsar = Placeholders.Get<TutorialPulsar>(highlighter, "_pulsar");
            pulsar.name = "Pulsar";
            pulsar.GetComponent<Image>().raycastTarget = false;

            AddGameModeSelectionTutorial(menu);
            AddUpgradeParametersTutorial(menu);
            AddGalaxyExplorationTutorial(menu);
        }

        /// <summary>
        /// The game-mode selection tutorial as the menu scene holds it: the scenario object with its
        /// four phrases and the class card's highlight; on the battle selection page the marker it
        /// points its hand at (the class card) and the reference to the swipe area it leaves
        /// unlocked, both found by the tutorial's id.
        /// </summary>
        private static void AddGameModeSelectionTutorial(PlayerMenu menu)
        {
            const string id = "Tutorial_GMS";
            var selection = menu.GetComponentInChildren<BattleSelectionUi>(true);
            if (selection == null)
            {
                return;
            }
            var classCard = selection.GetComponentsInChildren<BattleSelectionItem>(true).First(i => i.Type == BattleSelectionType.Class);
            var swipeArea = Placeholders.Get<BattleSelectionCarousel>(selection, "_carousel").GetComponent<ScrollRect>();
            var marker = new GameObject("TutorialPointer_" + id, typeof(RectTransform));
            marker.transform.SetParent(classCard.transform, false);
            var placeholder = marker.AddComponent<TutorialPointerPlaceholder>();
            Placeholders.Set(placeholder, "_tutorialId", id);
            Placeholders.Set(placeholder, "_pointerSettings", new TutorialPointerSettings { Type = TutorialPointerType.Hand, FollowTarget = true });
            var reference = swipeArea.gameObject.AddComponent<TutorialComponentRef>();
            Placeholders.Set(reference, "_tutorialId", id);
            Placeholders.Set(reference, "_value", swipeArea);

            Placeholders.Create<GameModeSelectionTutorial>(menu.transform, name: "GameModeSelectionTutorial", setup: t =>
            {
                Placeholders.Set(t, "_step1Phrase", new PhraseSettings { TextId = "New battles are open to you, commander!", TapToContinueLabel = true });
                Placeholders.Set(t, "_step2Phrase", new PhraseSettings { TextId = "Swipe to the class battles.", RaycastBackground = false, BackgroundAlpha = 0f });
                Placeholders.Set(t, "_step3Phrase", new PhraseSettings { TextId = "Class battles pit your ship against ships of its own class.", TapToContinueLabel = true });
                Placeholders.Set(t, "_step4Phrase", new PhraseSettings { TextId = "Win more battles to open them.", TapToContinueLabel = true, CloseByClick = true });
                Placeholders.Set(t, "_step3Highlight", new TutorialHighlightSettings { Type = TutorialHighlightType.FollowRect });
            });
        }

        /// <summary>
        /// The module-upgrades tutorial as the menu scene holds it: on the tech tab, once the player
        /// may upgrade modules, a dialog, a second one with the tutorial module's tech highlighted,
        /// then the "ModuleUpgrades" resources pack granted (the gain popup closes on a tap).
        /// </summary>
        private static void AddUpgradeParametersTutorial(PlayerMenu menu)
        {
            var root = new GameObject("UpgradeParametersTutorial");
            root.transform.SetParent(menu.transform, false);
            T Step<T>(string name) where T : AbstractTutorialStep => TutorialStep<T>(root, name);
            var hello = Step<ShowDialogStep>("Hello");
            Placeholders.Set(hello, "_phrases", new List<PhraseSettings> { new PhraseSettings { TextId = "Your modules can now be upgraded, commander!", TapToContinueLabel = true, CloseByClick = true } });
            var tech = Step<ShowDialogStep>("Tech");
            Placeholders.Set(tech, "_phrases", new List<PhraseSettings> { new PhraseSettings { TextId = "Open a researched module to upgrade its parameters.", TapToContinueLabel = true, CloseByClick = true } });
            var highlight = tech.gameObject.AddComponent<TutorialHighlightShow>();
            Placeholders.Set(highlight, "_targetGameObjectName", "TechTreeButton" + UpgradeParametersTutorial.TutorialModule);
            Placeholders.Set(highlight, "_tutorialHighlightSettings", new TutorialHighlightSettings { Type = TutorialHighlightType.FollowRect });
            var grant = Step<GrantTutorialResourcesStep>("Grant");
            Placeholders.Set(grant, "_resourcesPackId", "ModuleUpgrades");

            var tutorial = root.AddComponent<UpgradeParametersTutorial>();
            Placeholders.Set(tutorial, "_tutorialId", "UpgradeParametersTutorial");
            Placeholders.Set(tutorial, "_steps", new List<AbstractTutorialStep> { hello, tech, grant });
        }

        private static T TutorialStep<T>(GameObject root, string name) where T : AbstractTutorialStep
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform, false);
            var step = go.AddComponent<T>();
            Placeholders.Set(step, "_unlockElements", new List<string>());
            return step;
        }

        /// <summary>
        /// The galaxy exploration tutorial as the menu scene holds it: when the scanner first opens, a dialog, the
        /// "GalaxyExploration" pack (its first coordinates) granted, a dialog on scanning, and the scan.
        /// </summary>
        private static void AddGalaxyExplorationTutorial(PlayerMenu menu)
        {
            var root = new GameObject("GalaxyExplorationTutorial");
            root.transform.SetParent(menu.transform, false);
            T Step<T>(string name) where T : AbstractTutorialStep => TutorialStep<T>(root, name);
            var hello = Step<ShowDialogStep>("Hello");
            Placeholders.Set(hello, "_phrases", new List<PhraseSettings> { new PhraseSettings { TextId = "The scanner finds what coordinates hide, commander!", TapToContinueLabel = true, CloseByClick = true } });
            var grant = Step<GrantTutorialResourcesStep>("Grant");
            Placeholders.Set(grant, "_resourcesPackId", "GalaxyExploration");
            var scan = Step<ShowDialogStep>("Scan");
            Placeholders.Set(scan, "_phrases", new List<PhraseSettings> { new PhraseSettings { TextId = "Choose the coordinates and scan them.", TapToContinueLabel = true, CloseByClick = true } });
            var scanning = Step<Tutorial.Situational.GalaxyExploration.GalaxyCoordinatesScanningTutorialStep>("Scanning");

            var tutorial = root.AddComponent<Tutorial.Situational.GalaxyExploration.GalaxyExplorationTutorial>();
            Placeholders.Set(tutorial, "_tutorialId", "GalaxyExplorationTutorial");
            Placeholders.Set(tutorial, "_waitForAllPopupsAndStart", false);
            Placeholders.Set(tutorial, "_steps", new List<AbstractTutorialStep> { hello, grant, scan, scanning });
        }
    }
}
