// Host (the engine's part): the cheat panel of the PlayerMenu scene, built in code.
using Cheats;
using UI;
using UI.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The cheat panel (CheatPanel with its CheatTabControl, the tab and tab-button prefabs and the
        /// element prefabs), hidden, behind a "Cheats" button; the panel builds its elements when first shown.
        /// </summary>
        static partial void AddToolParts(PlayerMenu menu)
        {
            var panel = Placeholders.Create<CheatPanel>(menu.transform, name: "CheatPanel", setup: p =>
            {
                var control = p.gameObject.AddComponent<CheatTabControl>();
                p.gameObject.AddComponent<ToggleGroup>();
                Placeholders.Set(control, "_tabButtonPrefab", Placeholders.Prefab<CheatTabButton>(setup: b =>
                {
                    b.gameObject.AddComponent<Toggle>();
                    Placeholders.Create<Text>(b.transform, name: "Label");
                }));
                Placeholders.Set(control, "_tabPrefab", Placeholders.Prefab<CheatTab>(setup: t => t.gameObject.AddComponent<GridLayoutGroup>()));
                Placeholders.Fill(control, 4);
                Placeholders.Set(p, "_tabControl", control);
                Placeholders.Set(p, "_buttonPrefab", Placeholders.Prefab<CheatButton>(setup: b =>
                {
                    Placeholders.Create<Text>(b.transform, name: "Label");
                    Placeholders.Create<EnhancedButton>(b.transform, name: "Button");
                }));
                Placeholders.Set(p, "_inputButtonPrefab", Placeholders.Prefab<CheatInputButton>(setup: b =>
                {
                    Placeholders.Create<Text>(b.transform, name: "Label");
                    var input = Placeholders.Create<InputField>(b.transform, name: "Input");
                    input.textComponent = Placeholders.Create<Text>(input.transform, name: "Text");
                    input.gameObject.AddComponent<CheatInput>();
                    Placeholders.Create<EnhancedButton>(b.transform, name: "Button");
                }));
                Placeholders.Set(p, "_outputPrefab", Placeholders.Prefab<CheatOutput>(setup: o => Placeholders.Create<Text>(o.transform, name: "Text")));
            });
            var toggle = panel.gameObject.AddComponent<CheatPanelToggle>();
            panel.gameObject.SetActive(false);
            Button(menu.transform, "Cheats", toggle, nameof(CheatPanelToggle.Toggle));
        }
    }

    public static partial class Scenes
    {
        /// <summary>
        /// The in-game test runner that EntryPoint instantiates and keeps for the whole run: a
        /// "TestRunner" toggle button, the list of scenario lines ("Tests", each line a "Name" text and
        /// a "Run" button) and the log ("TestLog", one text block per part of the log).
        /// </summary>
        private static IntegrationTests.InGameTestRunner TestRunnerPrefab() =>
            Placeholders.Prefab<IntegrationTests.InGameTestRunner>(name: "InGameTestRunner", setup: runner =>
            {
                Placeholders.Set(runner, "_canvas", runner.gameObject.AddComponent<Canvas>());
                Placeholders.Set(runner, "_toggleButton", Button(runner.transform, "TestRunner", runner, nameof(IntegrationTests.InGameTestRunner.ToggleState)).gameObject);
                Placeholders.Set(runner, "_testContainer", Placeholders.Create<RectTransform>(runner.transform, name: "Tests"));
                Placeholders.Set(runner, "_outputTransform", Placeholders.Create<RectTransform>(runner.transform, name: "TestLog"));
                Placeholders.Set(runner, "_outputTextPrefab", Placeholders.Prefab<Text>(name: "LogText"));
                Placeholders.Set(runner, "_linePrefab", Placeholders.Prefab<IntegrationTests.InGameTestLine>(name: "TestLine", setup: line =>
                {
                    Placeholders.Create<Text>(line.transform, name: "Name");
                    Placeholders.Create<Button>(line.transform, name: "Run");
                }));
            });
    }

    /// <summary>The button's part: shows and hides the cheat panel.</summary>
    public class CheatPanelToggle : MonoBehaviour
    {
        public void Toggle() => gameObject.SetActive(!gameObject.activeSelf);
    }
}
