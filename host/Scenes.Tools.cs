// Host (the engine's part): the cheat panel of the PlayerMenu scene, built in code.
using System;
using Cheats;
using Server.Request;
using UI;
using UI.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The cheat panel (CheatTabControl with its tab and tab-button prefabs) behind a
        /// "Cheats" button. The panel's elements come from CheatElementSettings: value cheats on
        /// the Common tab, currency cheats on the Other tab; each sends ServerManager.Cheat and
        /// refreshes the player's values.
        /// </summary>
        static partial void AddToolParts(PlayerMenu menu)
        {
            var control = Placeholders.Create<CheatTabControl>(menu.transform, name: "CheatPanel", setup: c =>
            {
                c.gameObject.AddComponent<ToggleGroup>();
                Placeholders.Set(c, "_tabButtonPrefab", Placeholders.Prefab<CheatTabButton>(setup: b =>
                {
                    b.gameObject.AddComponent<Toggle>();
                    Placeholders.Create<Text>(b.transform, name: "Label");
                }));
                Placeholders.Set(c, "_tabPrefab", Placeholders.Prefab<CheatTab>(setup: t => t.gameObject.AddComponent<GridLayoutGroup>()));
            });
            control.Init();
            var panel = control.gameObject.AddComponent<CheatPanel>();
            foreach (var settings in CheatPanel.Elements())
            {
                panel.Add(control[settings.TabType], settings);
            }
            control.gameObject.SetActive(false);
            Button(menu.transform, "Cheats", panel, nameof(CheatPanel.Toggle));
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

    /// <summary>The panel's elements, and the button that shows and hides it.</summary>
    public class CheatPanel : MonoBehaviour
    {
        public void Toggle() => gameObject.SetActive(!gameObject.activeSelf);

        public static CheatElementSettings[] Elements()
        {
            CheatElementSettings Value(string name, CheatType type, string input, CheatTabType tab = CheatTabType.Common) =>
                CheatElementSettings.InputButtonSettings(name, value =>
                    ServerManager.Instance.Cheat<GetPlayerValuesRequest>(type, "", int.TryParse(value, out var amount) ? amount : 0), input, tab);
            return new[]
            {
                CheatElementSettings.OutputSettings(() => Data.PlayerData.Instance == null ? null
                    : $"Level {Data.PlayerData.Instance.PlayerLevel}, soft {Data.PlayerData.Instance.SoftCurrency}, hard {Data.PlayerData.Instance.HardCurrency}",
                    CheatTabType.Common),
                Value("Soft", CheatType.Soft, "1000"),
                Value("Hard", CheatType.Hard, "100"),
                Value("Level", CheatType.Level, "1"),
                Value("Experience", CheatType.Experience, "100"),
                Value("Rating", CheatType.Rating, "100"),
                Value("Chips", CheatType.Chips, "10", CheatTabType.Other),
                Value("GoldChips", CheatType.GoldChips, "10", CheatTabType.Other),
                CheatElementSettings.ButtonSettings("ResetFFATimer", () =>
                    ServerManager.Instance.Cheat<GetPlayerValuesRequest>(CheatType.ResetFFATimer), CheatTabType.Other),
            };
        }

        /// <summary>An element of the settings' type, named after it, added to its tab.</summary>
        public void Add(CheatTab tab, CheatElementSettings settings)
        {
            CheatElement element;
            switch (settings.Type)
            {
                case CheatElementType.CheatOutput:
                    element = Element<CheatOutput>("Output");
                    break;
                case CheatElementType.CheatInputButton:
                    element = Element<CheatInputButton>(settings.Name);
                    var input = Placeholders.Create<InputField>(element.transform, name: settings.Name + "Input");
                    input.textComponent = Placeholders.Create<Text>(input.transform, name: "Text");
                    input.text = settings.InputText;
                    settings.TextFunc = () => input.text;
                    break;
                default:
                    element = Element<CheatButton>(settings.Name);
                    break;
            }
            element.ApplySettings(settings);
            tab.AddElement(element);
        }

        private static T Element<T>(string name) where T : CheatElement
        {
            var go = new GameObject(name);
            Placeholders.Create<Text>(go.transform, name: "Label");
            if (typeof(T) != typeof(CheatOutput))
            {
                Placeholders.Create<EnhancedButton>(go.transform, name: name + "Button");
            }
            return go.AddComponent<T>();
        }
    }
}
