// Host (the engine's part): the shipyard's popup prefabs as the project's prefabs hold them:
// the module info's parameter panel and control panel; the replace prompt's text; the module upgrades' parameter toggles, shared tween and picked parameter; the booster selection's back and OK buttons; the build menu with its copy and clear buttons for the three builds and its close button.
using System.Collections.Generic;
using System.Linq;
using Installers;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static partial class Assets
    {
        static partial void ConfigureShipyard(ProjectInstaller installer)
        {
            // The parameter panel prefab holds its panel; the buy and close buttons are on the control panel, where the game's
            // own test scenarios find them (StructuralFrame/ControlPanel).
            var info = PopupPrefab<ModuleInfoPopup>(installer);
            Placeholders.Set(info, "_parameterPanelPrefab", Placeholders.Prefab<UI.ModuleInfo.ModuleParameterPanel>().gameObject);
            var controls = Scenes.Child(Scenes.Child(info.transform, "StructuralFrame"), "ControlPanel");
            var buy = Placeholders.Get<Button>(info, "_buyButton");
            buy.transform.SetParent(controls, false);
            Scenes.Place(buy, 740f, 150f).name = "BuyButton";
            Scenes.Place(Scenes.Button(controls, "CloseButton", info, nameof(Popup.Close)), 540f, 150f);

            // The parameter scheme holds four parameter toggles (Parameter1..Parameter4).
            ReplacePopupPrefab(installer, () => Placeholders.Prefab<UI.ModuleParameterUpgrade.ModuleUpgradesPopup>(setup: popup =>
                Placeholders.Set(popup, "_moduleParametersUpgradePanel", Placeholders.Create<UI.ModuleParameterUpgrade.ModuleParametersUpgradePanel>(
                    popup.transform, name: "_moduleParametersUpgradePanel", setup: scheme =>
                        Placeholders.Set(scheme, "_moduleParameters", Enumerable.Range(1, 4).Select(n =>
                            Placeholders.Create<UI.ModuleParameterUpgrade.ModuleParameterUpgradePanel>(scheme.transform, name: "Parameter" + n,
                                setup: panel => panel.gameObject.AddComponent<Toggle>())).ToList())))));
            // One upgrade tween, which the popup and its parameter scheme share; the picked parameter's icon, title and
            // values sit in the part that shows while its upgrade is available.
            var upgrades = PopupPrefab<UI.ModuleParameterUpgrade.ModuleUpgradesPopup>(installer);
            var scheme = Placeholders.Get<Component>(upgrades, "_moduleParametersUpgradePanel");
            Object.DestroyImmediate(Placeholders.Get<Component>(scheme, "_parameterUpgradeTween").gameObject);
            Placeholders.Set(scheme, "_parameterUpgradeTween", Placeholders.Get<Component>(upgrades, "_parameterUpgradeTween"));
            var picked = Placeholders.Get<Component>(upgrades, "_pickedParameterPanel");
            foreach (var part in new[] { "_icon", "_title", "_value", "_nextValueRoot", "_changesIndicator", "_nextLevelValue" })
            {
                var go = Placeholders.Get<Object>(picked, part) as GameObject ?? Placeholders.Get<Component>(picked, part).gameObject;
                go.transform.SetParent(Placeholders.Get<GameObject>(picked, "_parameterUpgradeAvailableRoot").transform, false);
            }
            // A parameter's upgrade (its pay button, boosters and chance) hides while the module itself can level up.
            foreach (var part in new[] { "_upgradeParameterButton", "_probabilityBoosterButton", "_chipsBoosterButton", "_softBoosterButton", "_probabilityValue" })
            {
                Placeholders.Get<Component>(upgrades, part).transform.SetParent(Placeholders.Get<GameObject>(upgrades, "_upgradeParameterInfoRoot").transform, false);
            }

            // The replace prompt's label holds its text's key; the ship's name goes into it.
            Placeholders.Get<Text>(PopupPrefab<ReplacePopup>(installer), "_text").text = "%REPLACE_TEXT%";

            // The back button (none selected) and the OK button (some selected) close the selection.
            ReplacePopupPrefab(installer, () => Placeholders.Prefab<BoosterSelectionPopup>(setup: popup =>
            {
                foreach (var field in new[] { "_backButton", "_okButton" })
                {
                    var button = new GameObject(field, typeof(RectTransform)).AddComponent<Button>();
                    button.transform.SetParent(popup.transform, false);
                    button.onClick.AddPersistentListener(popup, nameof(Popup.Close));
                    Placeholders.Set(popup, field, button.gameObject);
                }
            }));

            // One copy and one clear button per build, named by the build's number.
            ReplacePopupPrefab(installer, () => Placeholders.Prefab<ShipBuildPopup>(setup: popup =>
            {
                List<Button> Buttons(string prefix) => Enumerable.Range(1, 3).Select(n =>
                {
                    var go = new GameObject(prefix + n, typeof(RectTransform));
                    go.transform.SetParent(popup.transform, false);
                    return go.AddComponent<Button>();
                }).ToList();
                Placeholders.Set(popup, "_copyButtons", Buttons("CopyTo"));
                Placeholders.Set(popup, "_clearButtons", Buttons("Clear"));
                var close = new GameObject("_closeButton", typeof(RectTransform)).AddComponent<Button>();
                close.transform.SetParent(popup.transform, false);
                close.onClick.AddPersistentListener(popup, nameof(Popup.Close));
            }));
        }
    }
}
