// Host (the engine's part): the shipyard's scene objects (yard, build, mods and buy tabs, the build area,
// the module picker, the build camera), wired as the scene file would wire them.
using System.Linq;
using Data;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static partial class Scenes
    {
        static partial void AddShipyardParts(PlayerMenu menu, ShipyardUI shipyard)
        {
            // The tab control sits on the shipyard object, so the build, mods and buy tabs are its children.
            var tabs = shipyard.gameObject.AddComponent<ShipyardTabControl>();
            foreach (var owner in new Component[] { shipyard, menu })
            {
                Object.DestroyImmediate(Placeholders.Get<ShipyardTabControl>(owner, "_shipyardTabControl").gameObject);
                Placeholders.Set(owner, "_shipyardTabControl", tabs);
            }

            // The yard page, laid out and named as the game's own test scenarios find its parts (src/IntegrationTests/Buttons.cs):
            // the side arrows, the locked slot's unlock button and the bottom bar of the shown ship's buttons.
            var yard = Placeholders.Create<ShipyardTab>(shipyard.transform, name: "YardUI", setup: t => Placeholders.Set(t, "_type", ShipyardTabType.Yard));
            var bottomNav = Layer(Child(yard.transform, "BottomNav"));
            var sideNavigation = Child(yard.transform, "YardSideNavigation");
            foreach (var (field, parent, name, x, y) in new[]
            {
                ("_buyShipButton", bottomNav, "SellShipButton", 400f, 80f),
                ("m_editButton", bottomNav, "EditShipButton", 640f, 80f),
                ("m_modButton", yard.transform, "m_modButton", 880f, 80f),
                ("m_yardLeftButton", sideNavigation, "LeftArrow", 60f, 360f),
                ("m_yardRightButton", sideNavigation, "RightArrow", 1220f, 360f),
                ("m_unlockSlotButton", yard.transform, "UnlockSlotButton", 640f, 250f),
            })
            {
                var part = Placeholders.Get<Component>(shipyard, field);
                part.transform.SetParent(parent, false);
                part.name = name;
                Place(part, x, y);
            }

            // The screen regions the ships are fitted into: the yard's, the buy tab's and the build tab's.
            foreach (var (owner, field) in new[] { ((Component)shipyard, "_yardBounds"), (shipyard, "_buyBounds"), (Placeholders.Get<BuildUi>(shipyard, "_buildUi"), "_bounds") })
            {
                Placeholders.Get<RectTransform>(owner, field).sizeDelta = new Vector2(1000f, 500f);
            }

            // The buttons' calls that the scene sets (the code names them [UsedImplicitly]).
            Persistent(shipyard, "m_editButton", nameof(ShipyardUI.EditShip));
            Persistent(shipyard, "m_yardLeftButton", nameof(ShipyardUI.PreviousShip));
            Persistent(shipyard, "m_yardRightButton", nameof(ShipyardUI.NextShip));
            Persistent(shipyard, "m_buyLeftButton", nameof(ShipyardUI.PreviousShip));
            Persistent(shipyard, "m_buyRightButton", nameof(ShipyardUI.NextShip));
            Persistent(shipyard, "m_unlockSlotButton", nameof(ShipyardUI.BuyShipyardSlot));

            // The category buttons are named after their ship class, so a tap can name them.
            var selector = menu.GetComponentInChildren<ShipPurchaseCategorySelector>(true);
            if (selector != null)
            {
                Placeholders.Get<ShipCategory>(selector, "_categoryTemplate").gameObject.AddComponent<NamedAfterText>().Prefix = "Category";
            }

            // The buy tab's states hold their own parts (BuyUI.SetState shows one state): the buy button and
            // price, the purchase above the player's level, the research button.
            var buyUi = Placeholders.Get<BuyUI>(shipyard, "_buyUI");
            foreach (var (state, parts) in new[]
            {
                ("_normalState", new[] { "_buyButton", "_buyPrice" }),
                ("_lockedState", new[] { "_buyLockedButton", "_buyLockedPrice", "_lockedText" }),
                ("_researchState", new[] { "_researchButton" }),
            })
            {
                foreach (var part in parts)
                {
                    Placeholders.Get<Component>(buyUi, part).transform.SetParent(Placeholders.Get<GameObject>(buyUi, state).transform, false);
                }
            }
            buyUi.name = "BuyUI";
            Placeholders.Get<GameObject>(buyUi, "_normalState").name = "NormalState";
            Place(Placeholders.Get<Button>(buyUi, "_buyButton"), 1100f, 80f).name = "BuyButton";

            // The helper's messages (BuildHelper, one for the scene) show over every shipyard tab, not only the build tab.
            Placeholders.Get<BuildHelper>(Placeholders.Get<BuildUi>(shipyard, "_buildUi"), "_buildHelper").transform.SetParent(shipyard.transform, false);

            // The build area covers the screen (screen pixels: 1280 x 720) behind the module picker;
            // the code finds it by the name "BuildArea".
            var area = Placeholders.Create<BuildArea>(menu.transform, name: "BuildArea");
            var areaImage = area.gameObject.AddComponent<Image>();
            areaImage.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
            area.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            area.transform.SetAsFirstSibling();

            // The module picker belongs to the build tab (it lists the unlocked modules each time the tab opens):
            // a row of module buttons along the bottom edge, each named after its module.
            Placeholders.Create<ModulePicker>(Placeholders.Get<BuildUi>(shipyard, "_buildUi").transform, setup: picker =>
                Placeholders.Set(picker, "_moduleCategoryPrefab", Placeholders.Prefab<ModuleCategory>(setup: category =>
                    Placeholders.Set(category, "_moduleButtonPrefab", Placeholders.Prefab<ModuleButton>(setup: button =>
                    {
                        button.gameObject.AddComponent<Image>();
                        button.gameObject.AddComponent<PickerSlot>();
                    })))));
            Placeholders.Create<PowerMeter>(menu.transform);

            // The build panel holds one toggle per build variant (Build1..Build3).
            var buildUi = Placeholders.Get<BuildUi>(shipyard, "_buildUi");
            // The accept button is on the panel that shows once the build may be accepted.
            buildUi.name = "BuildUI";
            var editButtons = Placeholders.Get<GameObject>(buildUi, "_buttonsPanel");
            editButtons.name = "EditButtonsPanel";
            var accept = Placeholders.Get<Button>(buildUi, "_acceptButton");
            accept.transform.SetParent(editButtons.transform, false);
            Place(accept, 1180f, 200f).name = "Accept";
            var buildPanel = Placeholders.Get<RectTransform>(buildUi, "_buildPanel");
            Placeholders.Set(buildUi, "_buildButtons", System.Linq.Enumerable.Range(1, 3).Select(n =>
            {
                var go = new GameObject("Build" + n, typeof(RectTransform), typeof(Button));
                go.transform.SetParent(buildPanel, false);
                return go.AddComponent<UI.Buttons.SimpleToggle>();
            }).ToArray());

            // The tech tab: the menu bar button opens it; the tree scrolls, and a tap on a tech button
            // (TechTreeButton<module>, the button itself) shows its info.
            MenuBarButton(menu, "m_techTreeButton", PlayerMenuTabType.Tech);
            var tree = menu.GetComponentInChildren<UI.TechTree.TechTree>(true);
            if (tree.GetComponent<ScrollRect>() == null)
            {
                tree.gameObject.AddComponent<ScrollRect>();
            }
            var template = Placeholders.Get<UI.TechTree.TechTreeButton>(tree, "_techTemplate");
            Object.DestroyImmediate(Placeholders.Get<Component>(template, "_button").gameObject);
            var techButton = template.gameObject.AddComponent<UI.Buttons.LongClickButton>();
            techButton.targetGraphic = template.gameObject.AddComponent<Image>();
            techButton.onClick.AddPersistentListener(template, nameof(UI.TechTree.TechTreeButton.ShowInfo));
            Placeholders.Set(template, "_button", techButton);
            template.gameObject.SetActive(false);
            // The tree's columns (weapons, defense, utility) lay their buttons out from the top down.
            foreach (var (field, x) in new[] { ("_weaponsContainer", 300f), ("_defenseContainer", 640f), ("_utilityContainer", 980f) })
            {
                Placeholders.Get<Transform>(tree, field).gameObject.AddComponent<Column>().Origin = new Vector2(x, 560f);
            }
            Placeholders.Get<Component>(tree, "_emptyTemplate").gameObject.SetActive(false);

            // The repair timer of the shown ship: its countdown, instant-repair price and button, shown while a repair runs.
            var timer = Placeholders.Create<RepairTimer>(shipyard.transform, name: "RepairTimer");
            Placeholders.Get<Text>(timer, "_timeText").transform.SetParent(Placeholders.Get<GameObject>(timer, "_container").transform, false);

            // The build camera is the main camera.
            var camera = Camera.main;
            Placeholders.Create<BuildCamera>(menu.transform, setup: c =>
            {
                Placeholders.Set(c, "_camera", camera);
                Placeholders.Set(c, "_transform", camera.transform);
            });
            Placeholders.Create<BuildCameraController>(menu.transform, setup: c => Placeholders.Set(c, "_camera", camera));

            // The build ship's cells are named after their grid place (Cell<x>_<y>), so a touch can name them.
            var cell = Placeholders.Get<ShipCell>(Placeholders.Get<Ship>(CustomScriptableObject<BlueprintDatabase>.Instance, "_buildShipPrefab"), "_cellPrefab");
            if (cell.GetComponent<CellName>() == null)
            {
                EngineLoop.BeginPrefab();
                cell.gameObject.AddComponent<CellName>();
                EngineLoop.EndPrefab();
            }
        }

        private static void Persistent(Component owner, string field, string method)
        {
            var button = Placeholders.Get<Button>(owner, field);
            button?.onClick.AddPersistentListener(owner, method);
        }
    }

    /// <summary>Lays a picker's module button out in a row along the screen's bottom edge, named after its module.</summary>
    public class PickerSlot : MonoBehaviour
    {
        private void LateUpdate()
        {
            var button = GetComponent<ModuleButton>();
            if (button.GetModulePrefab() != null)
            {
                name = button.ModuleName;
            }
            transform.position = new Vector3(80f + 110f * transform.GetSiblingIndex(), 60f, 0f);
        }
    }

    /// <summary>Lays the active children out in a column from the top down, as the scene's layout group would.</summary>
    public class Column : MonoBehaviour
    {
        public Vector2 Origin;

        private void LateUpdate()
        {
            var row = 0;
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    child.position = new Vector3(Origin.x, Origin.y - 110f * row++, 0f);
                }
            }
        }
    }

    /// <summary>Names a ship cell after its grid place.</summary>
    public class CellName : MonoBehaviour
    {
        private void LateUpdate()
        {
            var position = GetComponent<ShipCell>().GridPosition;
            name = $"Cell{position.x}_{position.y}";
        }
    }

    /// <summary>Names the object after the text it shows, so the text console can name it.</summary>
    public class NamedAfterText : MonoBehaviour
    {
        public string Prefix;

        private void LateUpdate()
        {
            var text = GetComponentInChildren<Text>();
            if (text != null && !string.IsNullOrEmpty(text.text))
            {
                name = Prefix + text.text;
            }
        }
    }
}
